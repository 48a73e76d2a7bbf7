using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh run of the game in its own data folder, driven as a player drives the Player.
/// </summary>
public sealed class Play : IDisposable
{
  public readonly string Data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
  public Session Session;

  /// <summary>
  /// Without a scene: only the engine, on a clean clock and data folder.
  /// </summary>
  public static Play Bare()
  {
    Play play = new Play();
    Host.Reset(play.Data, Path.Combine(AppContext.BaseDirectory, "Resources"), 7);
    return play;
  }

  /// <summary>
  /// The Player started on the front end, after its first second.
  /// </summary>
  public static Play Start()
  {
    Play play = new Play();
    play.Session = new Session(play.Data, 7);
    play.Wait(1f);
    return play;
  }

  /// <summary>
  /// The Player started and the level chosen, on its intro.
  /// </summary>
  public static Play Loaded(int level)
  {
    Play play = Start();
    play.Level(level);
    return play;
  }

  /// <summary>
  /// Starts the Player again on the same data folder, as a player relaunching the game.
  /// </summary>
  public Play Relaunch()
  {
    Session = new Session(Data, 7);
    Wait(1f);
    return this;
  }

  public void Wait(float seconds) { Host.Run(seconds); }

  /// <summary>
  /// Chooses a level as the level grid does, through the Loading screen, and waits on its intro.
  /// </summary>
  public void Level(int number)
  {
    GlobalsManager.Instance.LoadLevel = number;
    GlobalsManager.Instance.CurrentTier = (number - 1) / 7 + 1;
    ((ScreenManager)UnityEngine.Object.FindObjectOfType(typeof(ScreenManager))).PushScreen(ScreenIDs.Loading);
    Wait(2f);
  }

  /// <summary>
  /// Taps Play on the intro and waits until the game takes input.
  /// </summary>
  public void Begin()
  {
    Do("tap PlayButton.png");
    Wait(1f);
  }

  /// <summary>
  /// Drops the front piece on every stack of the level, as the drop timer drops it at the cursor,
  /// until the level is won, and waits for the end of the level.
  /// </summary>
  public void Win()
  {
    MapManager map = MapManager.Instance;
    Levels.EPieces shape = GameplayManager.Instance.PeekNextPiece();
    int units = GlobalsManager.Instance.UnitsPerAxis;
    for (int x = 0; x < units && !map.IsGameEnding; x++)
    {
      for (int y = 0; y < units && !map.IsGameEnding; y++)
      {
        PieceBehaviour piece = map.GetPieceAtLocation(x, y, 0);
        if (piece != null && piece.Shape == shape && piece.Position.Equals(x, y))
        {
          map.CommitPiece(x, y, GameplayManager.Instance.ConsumeNextDropPiece(), DropType.User, true, true);
          Wait(0.7f);
        }
      }
    }
    Wait(3f);
  }

  public string Cursor() { return Screen().First(l => l.StartsWith("cursor ")); }

  public string Row(int y) { return Screen().First(l => l.StartsWith("row " + y + ":")); }

  public int Count(string image) { return Screen().Count(l => l.StartsWith("sprite " + image + " ")); }

  public int TimerPieces() { return Screen().Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, "^sprite Timer[0-9]+")); }

  public List<string> Do(string command) { return Session.Execute(command); }

  public List<string> Screen() { return Session.Screen(); }

  public bool Shows(string image) { return Screen().Any(l => l.StartsWith("sprite " + image + " ")); }

  public bool ShowsText(string text) { return Screen().Any(l => l.StartsWith("text \"" + text + "\"")); }

  public bool Logged(string fragment) { return Host.Lines.Any(l => l.Contains(fragment)); }

  public void Dispose()
  {
    Assert.Empty(Host.Exceptions);
    if (Directory.Exists(Data))
    {
      Directory.Delete(Data, true);
    }
  }
}
