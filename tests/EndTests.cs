/*
 * Plays levels through the Play harness and checks the win, loss, continue and pause screens, then
 * what the globals, achievements and the free end screen keep. Most tests load level 8 with At,
 * act through play.Do commands and play.Wait, and read back what is shown or logged, or what the
 * GlobalsManager and ScoreManager singletons hold. Miss is the way these tests lose a level. Each
 * Play is disposed by its using block. The relaunch tests check what outlives a restart.
 */
using System.Linq;
using Levels;
using UnityEngine;
using Xunit;

/// <summary>
/// The end of a level and the pause: J12 to J15, sign-in and achievements (J19), saved progress
/// (J20) and the free version's end screen (J21), with the rules they rest on.
/// </summary>
public class EndTests
{
  /// <summary>
  /// Loads the level and calls Begin, so the intro overlay is gone and play has started before a
  /// test acts. A redo brings the intro back, which is why J13 and J15 call Begin again after one.
  /// </summary>
  static Play At(int level)
  {
    Play play = Play.Loaded(level);
    play.Begin();
    return play;
  }

  /// <summary>
  /// Three drops off the stacks, each beside the last: the last timer stage is lost.
  /// </summary>
  static void Miss(Play play)
  {
    // The 160-pixel drag moves the cursor four cells off the first stack. Each 40-pixel drag after
    // a drop steps one cell east, since J8 shows 40 pixels as one cell.
    play.Do("drag 512 -384 512 -544");
    play.Do("doubletap 512 -384");
    play.Do("drag 512 -384 552 -384");
    play.Do("doubletap 512 -384");
    play.Do("drag 512 -384 552 -384");
    play.Do("doubletap 512 -384");
  }

  [Fact]
  public void J12_AWonLevelShowsItsScoresStarAndIsSaved()
  {
    using (Play play = At(8))
    {
      // Win ends the level as won, so the checks below read the win screen and what the win wrote
      // into GlobalsManager.
      play.Win();
      Assert.True(play.Shows("BackgroundImageWin.png"));
      Assert.True(play.ShowsText("Level 8"));
      Assert.True(play.ShowsText("Chapter 2"));
      Assert.True(play.ShowsText("Max Combo"));
      Assert.True(play.ShowsText("Perfect Game"));
      Assert.True(play.ShowsText("Time Bonus"));
      // The score is shown as a whole number, so the expected text is the floor of GameScore.
      Assert.True(play.ShowsText(Mathf.FloorToInt(ScoreManager.Instance.GameScore).ToString()));
      Assert.True(play.Shows("Star.png"));
      Assert.True(play.Shows("Level_008_Prize_Small.png"));

      GlobalsManager globals = GlobalsManager.Instance;
      Assert.True(globals.GetLevelComplete(8));
      Assert.True(globals.GetLevelHasStar(8));
      // The assertion expects LifetimeScore to be this one game's score, so it rests on no other
      // score having been added in this Play.
      Assert.Equal((int)ScoreManager.Instance.GameScore, globals.LifetimeScore);
      // The lifetime score, not the game score, is posted to the first board. Only the board name
      // is checked for the second.
      Assert.True(play.Logged("Game service: score " + globals.LifetimeScore + " on grp.leaderboard101"));
      Assert.True(play.Logged("on grp.leaderboard102"));
      // One starred level puts grp.Achievement_Stars02 at 100/7, about 14.286. The last argument
      // compares to three decimal places.
      Assert.Equal(100f / 7f, globals.GetAchievementProgress("grp.Achievement_Stars02"), 3);
    }
  }

  [Fact]
  public void J13_ALostLevelOffersRetryAndTheGrid()
  {
    using (Play play = At(8))
    {
      Miss(play);
      // The wait gives the lost last stage time to bring up the lose screen.
      play.Wait(2f);
      Assert.True(play.Shows("BackgroundImageLose.png"));
      Assert.True(play.ShowsText("Total"));
      Assert.False(GlobalsManager.Instance.GetLevelComplete(8));

      // The redo reloads level 8 from its start: the intro returns and the cursor is back on 30
      // 30.
      play.Do("tap RedoButton.png");
      play.Wait(1.5f);
      Assert.True(play.Shows("IntroOverlay.png"));
      Assert.Equal("cursor 30 30", play.Cursor());
      play.Begin();
      Miss(play);
      play.Wait(2f);
      // The grid button leaves the level; the front end loads, logged as scene FE.
      play.Do("tap GridButton.png");
      play.Wait(1f);
      Assert.True(play.Shows("PlayButton.png"));
      Assert.True(play.Logged("scene FE"));
    }
  }

  [Fact]
  public void J14_ContinueGoesToTheNextLevelOrThroughTheFrontEndToTheNextChapter()
  {
    using (Play play = At(8))
    {
      // Won as README's example wins it, with a largest combo of 1550.
      play.Do("doubletap 512 -384");
      // 120 pixels is three cells east, onto the second stack, so the second double tap combos
      // there too.
      play.Do("drag 512 -384 632 -384");
      play.Do("doubletap 512 -384");
      // Three seconds lets the win screen come up before its PlayButton, the continue, is tapped.
      play.Wait(3f);
      play.Do("tap PlayButton.png");
      play.Wait(1.5f);
      Assert.True(play.ShowsText("Level 9"));
      Assert.True(play.Shows("IntroOverlay.png"));

      // Level 9's win screen shows its own largest combo.
      play.Begin();
      play.Win();
      // 1350 is level 9's own largest combo, so level 8's 1550 was not carried over.
      Assert.True(play.ShowsText("1350"));
      play.Do("tap PlayButton.png");
      play.Wait(1.5f);
      play.Begin();
      // Leaving through the pause and the grid, then loading level 14, puts the test on the last
      // level of its chapter.
      play.Do("tap Pause.png");
      play.Do("tap GridButton.png");
      play.Wait(1f);
      play.Level(14);
      play.Begin();
      play.Win();
      // Cleared so the scene check sees only the loads caused by this continue.
      Host.Lines.Clear();
      play.Do("tap PlayButton.png");
      play.Wait(3f);
      // From a chapter's last level, continue loads the front end first and then the next
      // chapter's scene.
      Assert.Equal(new[] { "scene FE", "scene Level_Tier3" }, Host.Lines.Where(l => l.StartsWith("scene ")));
      Assert.True(play.ShowsText("Level 15"));
      Assert.Equal(3, GlobalsManager.Instance.CurrentTier);
    }
  }

  [Fact]
  public void J15_PauseDucksTheMusicHoldsTheClockAndResumesRedoesOrQuits()
  {
    using (Play play = At(8))
    {
      play.Do("tap Pause.png");
      Assert.True(play.Shows("PausePlayButton.png"));
      Assert.True(play.ShowsText("Level 8"));
      Assert.True(play.Shows("4x4.png"));
      // The music keeps playing while paused, ducked to 0.25. After the resume it is back at 0.50.
      Assert.Contains("sound Difficulty0Theme", play.Screen().Single(l => l.StartsWith("sound ")));
      Assert.EndsWith("volume 0.25", play.Screen().Single(l => l.StartsWith("sound ")));
      float time = ScoreManager.Instance.TotalTime;
      play.Wait(5f);
      // TotalTime is unchanged after five seconds of pause, so the clock is held.
      Assert.Equal(time, ScoreManager.Instance.TotalTime);

      // Muting effects from the pause swaps the button to its mute image.
      play.Do("tap SFXButton.png");
      Assert.True(play.Shows("SFXMuteButton.png"));
      play.Do("tap PausePlayButton.png");
      play.Wait(1f);
      Assert.True(ScoreManager.Instance.TotalTime > time);
      Assert.EndsWith("volume 0.50", play.Screen().Single(l => l.StartsWith("sound ")));
      Assert.True(play.Shows("Pause.png"));

      // A piece held by the magnet is let go by a redo; a second tap while it loads adds nothing.
      play.Do("tap 512 -384");
      // The piece picked up by the tap above is still held when the pause opens.
      play.Do("tap Pause.png");
      play.Do("doubletap 412 -600");
      play.Wait(1.5f);
      Assert.True(play.Shows("IntroOverlay.png"));
      // The cursor string has no holding, so the reload let the held piece go.
      Assert.Equal("cursor 30 30", play.Cursor());
      play.Begin();
      Assert.False(play.Shows("IntroOverlay.png"));
      play.Do("tap Pause.png");
      play.Do("tap GridButton.png");
      play.Wait(1f);
      Assert.True(play.Shows("PlayButton.png"));
    }
  }

  [Fact]
  public void J19_SignInSyncsAchievementsFromTheService()
  {
    using (Play play = Play.Start())
    {
      GameCenterBinding.authenticateLocalPlayer();
      GameCenterBinding.reportAchievement("grp.Achievement_Credits", 50f);

      play.Relaunch();
      // Right after the relaunch, the local store holds 0 for the credits achievement. Loading a
      // level signs in and copies the service's 50 back.
      Assert.Equal(0f, GlobalsManager.Instance.GetAchievementProgress("grp.Achievement_Credits"));
      play.Level(8);
      Assert.True(play.Logged("GameCenter Status => Player is authenticated"));
      Assert.Equal(50f, GlobalsManager.Instance.GetAchievementProgress("grp.Achievement_Credits"));
    }
  }

  [Fact]
  public void AnAchievementIsReportedOnlyAboveItsStoredProgress()
  {
    using (Play play = Play.Start())
    {
      AchievementManager achievements = AchievementManager.Instance;
      achievements.ReportAchievement("grp.Achievement_Nick", 50f);
      Host.Lines.Clear();
      // 40 is below and 50 equal to the stored 50, so neither is reported and nothing is logged.
      achievements.ReportAchievement("grp.Achievement_Nick", 40f);
      achievements.ReportAchievement("grp.Achievement_Nick", 50f);
      Assert.Empty(Host.Lines);
      achievements.ReportAchievement("grp.Achievement_Nick", 75f);
      Assert.True(play.Logged("Reporting achievement grp.Achievement_Nick at 75"));
      Assert.Equal(75f, GlobalsManager.Instance.GetAchievementProgress("grp.Achievement_Nick"));
    }
  }

  [Fact]
  public void J20_ProgressIsThereAfterARelaunch()
  {
    using (Play play = At(8))
    {
      play.Win();
      // Mute is set after the win, so the relaunch also shows whether it was saved.
      AudioManager.Instance.Mute = true;
      int lifetime = GlobalsManager.Instance.LifetimeScore;

      play.Relaunch();
      GlobalsManager globals = GlobalsManager.Instance;
      Assert.True(globals.GetLevelComplete(8));
      Assert.Equal(lifetime, globals.LifetimeScore);
      // The menu theme is present but marked muted.
      Assert.Contains(play.Screen(), l => l.StartsWith("sound MenuTheme") && l.EndsWith("muted"));
      play.Do("tap PlayButton.png");
      Assert.True(play.ShowsText("08"));
      // The star drawn on the grid shows that the star saved with the win outlived the relaunch.
      Assert.Contains("sprite Star.png 120 -470", play.Screen());
    }
  }

  [Fact]
  public void J21_TheFreeEndScreenGoesToTheCreditsOrTheStore()
  {
    using (Play play = Play.Start())
    {
      // The free end screen is built by hand on a new GameObject, and its button positions are set
      // before play.Wait lets it run.
      UIToolkit toolkit = new GameObject("FreeLevelComplete").AddComponent<UIToolkit>();
      FreeLevelComplete free = toolkit.gameObject.AddComponent<FreeLevelComplete>();
      free.BackButtonPosition = new Vector3(300, -600, 0);
      free.PurchaseButtonPosition = new Vector3(700, -600, 0);
      play.Wait(0.1f);
      Assert.True(play.Shows("BackgroundImageFreeLevel.png"));

      play.Do("tap PurchaseButton.png");
      // Only the start of the opened address is checked.
      Assert.True(play.Logged("Opening http"));
      // This tap lands on the back button position set above and leads to the credits, whose
      // Backing is shown.
      play.Do("tap 300 -600");
      play.Wait(1f);
      Assert.True(play.Shows("Backing.png"));
    }
  }

  [Fact]
  public void TheLastLevelContinuesToTheCreditsAndTheStarNeedsMoreThanPar()
  {
    using (Play play = At(8))
    {
      // With TotalScore 0 and an imperfect game, GameScore is the par-time bonus alone.
      ScoreManager.Instance.TotalScore = 0;
      ScoreManager.Instance.OnImperfectGameEvent(new OnImperfectGameEventHandler(null));
      // Par equals the game's score, so the score is not above par and no star is given.
      LevelBase last = new LevelBase { LevelNumber = 49, LastLevel = true, LevelName = "Last", ParScore = (int)ScoreManager.Instance.GameScore };
      // The game over is broadcast directly, with the win flag and the LevelBase built here,
      // rather than played.
      GameUtility.BroadcastMessage(OnGameOverHandler.EventName, new OnGameOverHandler(null, true, last));
      play.Wait(1f);
      Assert.False(play.Shows("Star.png"));
      Assert.True(GlobalsManager.Instance.GetLevelComplete(49));
      Assert.Equal(100f, GlobalsManager.Instance.GetAchievementProgress("grp.Achievement_Done"));

      // Continue on a level marked LastLevel goes to the credits.
      play.Do("tap PlayButton.png");
      play.Wait(1f);
      Assert.True(play.Shows("Backing.png"));
      Assert.True(play.ShowsText("Design"));
    }
  }
}
