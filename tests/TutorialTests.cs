/*
 * Plays each tutorial through the Play driver: At loads the level of the same number, taps Play
 * and confirms in the log that the tutorial started, then each test feeds taps, double taps and
 * drags at one fixed point with waits between them. The checks cover the tutorial text shown, the
 * completion flag in GlobalsManager and the end screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// J18: each of the seven tutorials played to its end on its level, once.
/// </summary>
public class TutorialTests
{
  static Play At(int level)
  {
    Play play = Play.Loaded(level);
    play.Begin();
    // The logged tutorial number must equal the level number, so each tutorial here is tied to its
    // own level.
    Assert.True(play.Logged("Checkpoint: Running tutorial " + level));
    return play;
  }

  [Fact]
  public void Tutorial1_TurnAndDropOnTheStackToWin()
  {
    using (Play play = At(1))
    {
      play.Wait(2f);
      play.Do("doubletap 512 -384");
      play.Wait(2f);
      Assert.True(play.ShowsText("Drag to turn the planet"));
      // A tap turns nothing; the turn onto the stack, three cells east, ends the step.
      play.Do("tap 512 -384");
      play.Wait(2f);
      Assert.True(play.ShowsText("Drag to turn the planet"));
      play.Do("drag 512 -384 632 -384");
      play.Wait(2f);
      Assert.True(play.ShowsText("Double tap to drop the piece"));
      play.Do("doubletap 512 -384");
      play.Wait(2.5f);
      Assert.True(play.ShowsText("The hole is through to the core."));
      // Dismissing the last box completes the tutorial and the level is won.
      play.Do("doubletap 512 -384");
      play.Wait(2f);
      Assert.True(GlobalsManager.Instance.Tutorial1Complete);
      Assert.True(play.Shows("BackgroundImageWin.png"));
    }
  }

  [Fact]
  public void Tutorial2_LiftAPieceBesideItsTwinAndDrop()
  {
    using (Play play = At(2))
    {
      play.Wait(1.5f);
      play.Do("doubletap 512 -384");
      play.Wait(3.5f);
      play.Do("doubletap 512 -384");
      play.Wait(6f);
      Assert.True(play.ShowsText("then drag it beside another one."));
      // By now the gear box has passed and the lifting step is on screen.
      Assert.False(play.ShowsText("The gear shows the next pieces."));
      play.Do("tap 512 -384");
      // The tap lifts the piece, then the drag moves it 40 units right, beside its twin.
      play.Do("drag 512 -384 552 -384");
      play.Wait(2.5f);
      Assert.True(play.ShowsText("Tap to put it down."));
      play.Do("tap 512 -384");
      play.Wait(2.5f);
      // The piece put down beside its twin makes a combo with the next one dropped on it.
      play.Do("doubletap 512 -384");
      Assert.True(play.Logged("sfx BlockComboLarge"));
      Assert.True(GlobalsManager.Instance.Tutorial2Complete);
    }
  }

  [Fact]
  public void Tutorial3_OneBoxThenPlay()
  {
    using (Play play = At(3))
    {
      play.Wait(1.5f);
      Assert.True(play.Shows("ArrowCursor.png"));
      play.Do("doubletap 512 -384");
      // No wait is needed: the double tap that closes the single box marks the tutorial complete
      // at once.
      Assert.True(GlobalsManager.Instance.Tutorial3Complete);
      Assert.False(play.Shows("TutorialBox.png"));
      // The clock runs on from where the tutorial held it.
      play.Wait(10f);
      Assert.True(play.ShowsText("2:49"));

      // Input is back: a double tap drops a piece on the stack.
      play.Do("doubletap 512 -384");
      Assert.True(play.Logged("sfx BlockComboLarge"));
    }
  }

  [Fact]
  public void Tutorial4_WaitForTheTimerToDrop()
  {
    using (Play play = At(4))
    {
      play.Wait(1.5f);
      play.Do("doubletap 512 -384");
      play.Wait(5.5f);
      play.Do("doubletap 512 -384");
      play.Wait(2f);
      Assert.True(play.ShowsText("drops by itself. Wait for it."));
      play.Wait(8f);
      // The step ends on the timer's drop, not on input: it is still open 8 seconds after the
      // prompt and finished 6 seconds later.
      Assert.False(GlobalsManager.Instance.Tutorial4Complete);
      play.Wait(6f);
      Assert.True(GlobalsManager.Instance.Tutorial4Complete);
    }
  }

  [Fact]
  public void Tutorial5_MissesLoseTheLevel()
  {
    using (Play play = At(5))
    {
      play.Wait(1.5f);
      play.Do("doubletap 512 -384");
      play.Wait(1.5f);
      play.Do("doubletap 512 -384");
      play.Wait(1.5f);
      play.Do("doubletap 512 -384");
      play.Wait(7f);
      Assert.True(play.ShowsText("No stages left: the level is lost."));
      play.Do("doubletap 512 -384");
      play.Wait(1f);
      // Closing the loss message both completes the tutorial and shows the lose screen.
      Assert.True(GlobalsManager.Instance.Tutorial5Complete);
      Assert.True(play.Shows("BackgroundImageLose.png"));
    }
  }

  [Fact]
  public void Tutorial6_OneBoxThenPlay()
  {
    using (Play play = At(6))
    {
      play.Wait(1.5f);
      play.Do("doubletap 512 -384");
      Assert.True(GlobalsManager.Instance.Tutorial6Complete);
    }
  }

  [Fact]
  public void Tutorial7_OneBoxThenPlayAndACompletedTutorialDoesNotComeBack()
  {
    using (Play play = At(7))
    {
      play.Wait(1.5f);
      play.Do("doubletap 512 -384");
      Assert.True(GlobalsManager.Instance.Tutorial7Complete);

      play.Do("tap Pause.png");
      play.Do("tap RedoButton.png");
      play.Wait(1.5f);
      // Clearing the log lines makes Logged see only what the replay writes, so the earlier
      // tutorial line cannot satisfy or spoil the check.
      Host.Lines.Clear();
      play.Begin();
      play.Wait(2f);
      Assert.False(play.Logged("Running tutorial"));
      Assert.False(play.Shows("TutorialBox.png"));
    }
  }
}
