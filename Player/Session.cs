using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// One run of the game and the commands a player types into it: wait, tap, doubletap, drag and
/// screen. Points are in the UI coordinates that screen prints: x from the left, y downward from the
/// top as negative numbers.
/// </summary>
public class Session
{
  /// <summary>
  /// Idle time after a gesture, so that the tap filter can tell it is over and take the next one.
  /// </summary>
  const float Settle = 0.5f;

  public Session(string dataPath, int seed)
  {
    Host.Reset(dataPath, Path.Combine(AppContext.BaseDirectory, "Resources"), seed);
    Scenes.Register();
    Host.Open("FE");
  }

  public List<string> Execute(string command)
  {
    string[] words = command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
      return new List<string>();
    }
    try
    {
      switch (words[0])
      {
        case "wait":
          Host.Run(Number(words[1]));
          return new List<string>();
        case "tap":
          if (words.Length == 2)
          {
            Vector2 at;
            if (!Find(words[1], out at))
            {
              return new List<string> { "nothing on screen shows " + words[1] };
            }
            Tap(at.x, at.y);
          }
          else
          {
            Tap(Number(words[1]), Number(words[2]));
          }
          return new List<string>();
        case "doubletap":
          DoubleTap(Number(words[1]), Number(words[2]));
          return new List<string>();
        case "drag":
          Drag(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4]));
          return new List<string>();
        case "screen":
          return Screen();
      }
    }
    catch (IndexOutOfRangeException)
    {
    }
    catch (FormatException)
    {
    }
    return new List<string> { "commands: wait S, tap IMAGE, tap X Y, doubletap X Y, drag X1 Y1 X2 Y2, screen, quit" };
  }

  static float Number(string word)
  {
    return float.Parse(word, CultureInfo.InvariantCulture);
  }

  static Touch At(TouchPhase phase, float x, float y, Vector2 delta)
  {
    return new Touch { phase = phase, position = new Vector2(x, y + UnityEngine.Screen.height), deltaPosition = delta };
  }

  bool Find(string image, out Vector2 at)
  {
    foreach (string line in UI.VisibleElements())
    {
      string[] words = line.Split(' ');
      if (words[0] == "sprite" && words[1] == image)
      {
        at = new Vector2(Number(words[2]), Number(words[3]));
        return true;
      }
    }
    at = Vector2.zero;
    return false;
  }

  public void Tap(float x, float y)
  {
    Host.Step(At(TouchPhase.Began, x, y, Vector2.zero));
    Host.Step(At(TouchPhase.Ended, x, y, Vector2.zero));
    Host.Run(Settle);
  }

  public void DoubleTap(float x, float y)
  {
    Host.Step(At(TouchPhase.Began, x, y, Vector2.zero));
    Host.Step(At(TouchPhase.Ended, x, y, Vector2.zero));
    Host.Step();
    Host.Step(At(TouchPhase.Began, x, y, Vector2.zero));
    Host.Step(At(TouchPhase.Ended, x, y, Vector2.zero));
    Host.Run(Settle);
  }

  /// <summary>
  /// Presses, moves in steps of at most eight pixels a frame, holds still for a frame and releases;
  /// a drag of 40 pixels turns the planet by one cell.
  /// </summary>
  public void Drag(float x1, float y1, float x2, float y2)
  {
    Vector2 from = new Vector2(x1, y1), to = new Vector2(x2, y2);
    int steps = Math.Max(2, (int)Math.Ceiling((to - from).magnitude / 8f));
    Vector2 step = (to - from) / steps;
    Host.Step(At(TouchPhase.Began, x1, y1, Vector2.zero));
    for (int i = 1; i <= steps; i++)
    {
      Vector2 p = from + step * i;
      Host.Step(At(TouchPhase.Moved, p.x, p.y, step));
    }
    Host.Step(At(TouchPhase.Stationary, x2, y2, Vector2.zero));
    Host.Step(At(TouchPhase.Ended, x2, y2, Vector2.zero));
  }

  static readonly string[] ShapeNames = { "N", "S", "I", "I2", "T", "T2", "T3", "T4", "L", "L2", "O", "Z", "Z2", "R" };

  /// <summary>
  /// What a player sees and hears: the visible sprites and texts, each sound playing and, while a
  /// level is played, the cursor cell and the top piece of each cell around it as its shape and
  /// layer (S is a shadow, - an empty cell).
  /// </summary>
  public List<string> Screen()
  {
    List<string> lines = UI.VisibleElements();
    GameplayManager gameplay = GameplayManager.Instance;
    if (gameplay != null && gameplay._GameState != GameState.Ending && MapManager.Instance != null && MapManager.Instance.Data != null)
    {
      int cx = InputBehaviour.Instance.GetCurrentX(), cy = InputBehaviour.Instance.GetCurrentY();
      lines.Add(string.Format("cursor {0} {1}{2}", MapPoint.WrapPoint(cx), MapPoint.WrapPoint(cy),
        gameplay.CurrentMagnetState == MagnetState.Moving ? " holding " + ShapeNames[(int)gameplay.CurrentMagnetPiece] : ""));
      lines.Add("columns " + string.Join(" ", Enumerable.Range(cx - 4, 9).Select(x => MapPoint.WrapPoint(x))));
      for (int y = cy - 4; y <= cy + 4; y++)
      {
        IEnumerable<string> cells = Enumerable.Range(cx - 4, 9).Select(x =>
        {
          PieceBehaviour piece = MapManager.Instance.GetPieceAtLocation(MapPoint.WrapPoint(x), MapPoint.WrapPoint(y));
          return piece == null || !piece.gameObject.activeInHierarchy ? "-" : ShapeNames[(int)piece.Shape] + piece.Position.Z;
        });
        lines.Add(string.Format("row {0}: {1}", MapPoint.WrapPoint(y), string.Join(" ", cells)));
      }
    }
    foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>())
    {
      if (source.isPlaying && source.clip != null)
      {
        lines.Add(string.Format(CultureInfo.InvariantCulture, "sound {0} volume {1:0.00}{2}", source.clip.name, source.volume, source.mute ? " muted" : ""));
      }
    }
    return lines;
  }
}
