using System.Linq;
using Levels;
using UnityEngine;
using Xunit;

/// <summary>
/// A level played as a player plays it from the level grid on: J7 to J11, J16, J17 and J22.
/// Level 8 has four stacks of Z pieces; the cursor starts on the first, at cell 30 30, and the
/// second is three cells east.
/// </summary>
public class GameTests
{
  [Fact]
  public void J7_ALevelStartsWithItsMapHudAndIntro()
  {
    using (Play play = Play.Loaded(8))
    {
      Assert.True(play.ShowsText("Level 8"));
      Assert.True(play.ShowsText("4X4"));
      Assert.True(play.Shows("IntroOverlay.png"));
      Assert.Equal(3, play.Count("z-large.png") + play.Count("z-largeHighlight.png"));
      Assert.True(play.Shows("ClockBox.png"));
      Assert.True(play.Shows("ScoreBox.png"));
      Assert.True(play.Shows("Pause.png"));
      Assert.True(play.Shows("Level_008_Sil_Small.png"));
      Assert.Equal(36, play.TimerPieces());
      Assert.Equal("cursor 30 30", play.Cursor());
      Assert.Equal("row 30: S1 I1 S1 Z1 Z1 S1 Z1 Z1 Z1", play.Row(30));

      play.Begin();
      Assert.False(play.Shows("IntroOverlay.png"));
      Assert.True(play.ShowsText("000000"));
      Assert.True(play.ShowsText("2:59"));
    }
  }

  [Fact]
  public void J8_ADragTurnsTheCursorAndTheShadowFollowsThenSnapsBack()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      play.Do("drag 512 -384 592 -384");
      play.Do("drag 512 -384 512 -424");
      play.Wait(1f);
      Assert.Equal("cursor 32 31", play.Cursor());
      int landing = MapManager.Instance.GetHighestLayerForNewPiece(EPieces.Z, 32, 31);
      Assert.Equal(new Vector3(32, 31, landing + 0.85f), GameplayManager.Instance.ShadowController.Extents);
      Assert.Equal(new Vector3(32, 31, 0), Shader.GetGlobalVector("_MapPosition"));
    }
  }

  [Fact]
  public void J9_ADoubleTapDropsTheFrontPieceAndCombosClearWithTheirShadows()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      play.Do("doubletap 512 -384");
      Assert.True(play.Logged("sfx BlockComboLarge"));
      Assert.True(play.ShowsText("001350"));
      Assert.Equal(3, play.Count("z-large.png") + play.Count("z-largeHighlight.png"));
      play.Wait(1.5f);
      // The stack and its shadows are gone, and the bridge above them has fallen to the core.
      Assert.Equal("row 30: S1 I1 - - - - Z1 Z1 Z1", play.Row(30));
      Assert.Equal("row 29: S1 I1 I20 I20 I20 - S1 S1 S1", play.Row(29));

      // A drop that matches nothing loses a timer stage and the chain.
      play.Do("drag 512 -384 512 -544");
      play.Do("doubletap 512 -384");
      Assert.True(play.Logged("sfx BadBlockDrop1"));
      play.Wait(1.5f);
      Assert.InRange(play.TimerPieces(), 20, 24);
      Assert.False(ScoreManager.Instance.PerfectGame);
      Assert.Equal(1f, ScoreManager.Instance.Multiplier);
    }
  }

  [Fact]
  public void J10_TheMagnetLiftsSlidesAndPutsDownAPiece()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      play.Do("tap 512 -384");
      Assert.Equal("cursor 30 30 holding Z", play.Cursor());
      Assert.Equal("row 30: S1 I1 S1 Z0 Z0 S1 Z1 Z1 Z1", play.Row(30));

      play.Do("drag 512 -384 472 -384");
      Assert.Equal("cursor 29 30 holding Z", play.Cursor());
      // West of it stands a blocker: the slide is refused.
      play.Do("drag 512 -384 472 -384");
      Assert.True(play.Logged("sfx BlockEMDragBlocked"));
      Assert.Equal("cursor 29 30 holding Z", play.Cursor());

      play.Do("tap 512 -384");
      Assert.Equal("cursor 29 30", play.Cursor());
      Assert.Equal("row 30: S1 S1 I1 Z1 Z1 Z0 S1 Z1 Z1", play.Row(30));

      // Held without a move, it drops by itself.
      play.Do("drag 512 -384 672 -384");
      play.Do("tap 512 -384");
      Assert.Contains("holding", play.Cursor());
      play.Wait(1f);
      Assert.DoesNotContain("holding", play.Cursor());
    }
  }

  [Fact]
  public void J11_TheDropTimerDrainsWarnsAndDropsByItself()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      // The timer waits five seconds, then drains its fourteen and warns for the last five.
      play.Do("drag 512 -384 512 -544");
      play.Wait(14f);
      Assert.True(GameplayManager.Instance.IsWarningActive);
      Assert.True(play.Logged("sfx QueueWarning"));
      Assert.True(play.TimerPieces() <= 13);

      play.Wait(5f);
      Assert.True(play.Logged("sfx BadBlockDrop1"));
      Assert.StartsWith("row 34: S1 S1 S1 Z2 Z2", play.Row(34));
      Assert.False(GameplayManager.Instance.IsWarningActive);
    }
  }

  [Fact]
  public void J16_ABigComboStartsTheRewardAndTheNextComboBlasts()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      Host.Lines.Clear();
      play.Do("doubletap 512 -384");
      Assert.True(ScoreManager.Instance.IsComboRewardActive);
      Assert.True(play.Shows("ComboReward.png"));

      play.Do("drag 512 -384 632 -384");
      float before = ScoreManager.Instance.TotalScore;
      play.Do("doubletap 512 -384");
      Assert.False(ScoreManager.Instance.IsComboRewardActive);
      // The combo that ends the reward shows its points and blocks.
      Assert.True(play.ShowsText("3100 points"));
      Assert.True(play.ShowsText("31 blocks"));
      Assert.True(ScoreManager.Instance.LargestChain >= 3);
      Assert.True(ScoreManager.Instance.TotalScore > before + 2 * 1550);
    }
  }

  [Fact]
  public void J17_ScoresStartTheSceneryAndWarningsZoomTheCamera()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      FadeController sky = (FadeController)Object.FindObjectOfType(typeof(FadeController));
      RotateController clouds = (RotateController)Object.FindObjectOfType(typeof(RotateController));
      Assert.False(sky.Triggered);

      play.Do("doubletap 512 -384");
      Assert.True(ExplosionManager.Instance.IsExploding);
      Assert.True(sky.Triggered);
      Assert.False(clouds.Triggered);
      play.Wait(1f);
      Assert.True(sky.renderer.material.color.a > 0.5f);

      play.Do("drag 512 -384 512 -544");
      play.Wait(14f);
      Assert.True(Camera.main.fieldOfView < 28f);
    }
  }

  [Fact]
  public void J22_MusicFollowsTheChapterAndEffectsKeepTheirLimits()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      Assert.Contains(play.Screen(), l => l.StartsWith("sound Difficulty0Theme"));

      play.Do("drag 512 -384 592 -384");
      Assert.Contains(play.Screen(), l => l.StartsWith("sound SphereTurn"));
      play.Wait(3f);
      Assert.DoesNotContain(play.Screen(), l => l.StartsWith("sound SphereTurn"));

      // A drag effect set anew while the last drag's sound plays lets the next drag ramp up.
      AudioManager.Instance.StartEMTurn();
      play.Wait(0.6f);
      AudioManager.Instance.SetEMTurnEffect(Sfx.BlockEMDrag);
      AudioManager.Instance.StartEMTurn();
      play.Wait(0.3f);
      Assert.DoesNotContain("volume 0.00", play.Screen().Single(l => l.StartsWith("sound BlockEMDrag")));

      // Effects of one group play no faster than its rate limit, and not at all when muted.
      Host.Lines.Clear();
      AudioManager.Instance.PlaySfx(Sfx.BlockDrop2);
      AudioManager.Instance.PlaySfx(Sfx.BlockDrop3);
      play.Wait(0.2f);
      AudioManager.Instance.PlaySfx(Sfx.BlockDrop4);
      AudioManager.Instance.MuteSFX = true;
      play.Wait(0.2f);
      AudioManager.Instance.PlaySfx(Sfx.BlockDrop5);
      Assert.Equal(new[] { "sfx BlockDrop2", "sfx BlockDrop4" }, Host.Lines.Where(l => l.StartsWith("sfx ")));

      // A track that ends fades out and another of the group follows.
      string track = play.Screen().First(l => l.StartsWith("sound Difficulty0Theme"));
      play.Wait(95f);
      Assert.Contains(play.Screen(), l => l.StartsWith("sound Difficulty0Theme") && l != track);
    }
  }
}
