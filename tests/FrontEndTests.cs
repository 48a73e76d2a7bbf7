/*
 * Checks the front end through the Play harness: the main menu, options, credits, badges and level
 * grid. It also checks two mechanisms beneath them, ScreenManager's push, pop and swap stack and
 * GameUtility's subscribe-and-broadcast messaging. Screens finds the live ScreenManager, so each
 * call acts on the stack the running menus use. Listener's handlers are private methods that
 * nothing in this file calls; they are reached only by the broadcasts. Most tests start on the
 * main menu with Play.Start, while the broadcast test uses Play.Bare and raises messages by hand.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The front end as a player uses it: J1 to J6, and the screen stack they rest on.
/// </summary>
public class FrontEndTests
{
  static ScreenManager Screens()
  {
    // The manager is looked up on each call instead of being kept, so it is read from the scene as
    // it stands.
    return (ScreenManager)Object.FindObjectOfType(typeof(ScreenManager));
  }

  [Fact]
  public void J1_TheGameStartsOnTheMainMenuWithMusic()
  {
    using (Play play = Play.Start())
    {
      Assert.True(play.Shows("PlayButton.png"));
      Assert.True(play.Shows("OptionsButton.png"));
      Assert.True(play.Shows("AchievementsButton.png"));
      Assert.True(play.Shows("CreditsButton.png"));
      Assert.Contains(play.Screen(), l => l.StartsWith("sound MenuTheme") && !l.EndsWith("muted"));
    }
  }

  [Fact]
  public void ScreensArePushedPoppedAndSwappedOnAStack()
  {
    using (Play play = Play.Start())
    {
      // Pushing Options covers the main menu, so the menu's PlayButton is no longer shown.
      Screens().PushScreen(ScreenIDs.Options);
      play.Wait(0.5f);
      Assert.True(play.Shows("ResetButton.png"));
      Assert.False(play.Shows("PlayButton.png"));

      // A swap replaces the top, so popping goes back under it, not to the swapped screen.
      Screens().SwapScreen(ScreenIDs.Badge);
      play.Wait(0.5f);
      Assert.True(play.Shows("NoPrizeYet_Badge.png"));
      Assert.False(play.Shows("ResetButton.png"));

      // Popping after the swap shows the main menu, not Options.
      Screens().PopScreen();
      play.Wait(0.5f);
      Assert.True(play.Shows("PlayButton.png"));
      Assert.False(play.Shows("NoPrizeYet_Badge.png"));
    }
  }

  /// <summary>
  /// A bare component whose handlers count game starts and try a subscription in the middle of a
  /// broadcast.
  /// </summary>
  class Listener : MonoBehaviour
  {
    /// <summary>
    /// The number of game-start broadcasts delivered to this object.
    /// </summary>
    public int Heard;

    void OnGameStartEvent(OnGameStartHandler eventArgs)
    {
      Heard++;
    }

    void OnKaboomEvent(OnKaboomEventHandler eventArgs)
    {
      // Subscribing while a broadcast is delivered is refused.
      GameUtility.SubscribeToMessages(new GameObject("Late"));
    }
  }

  [Fact]
  public void BroadcastsReachSubscribedObjectsOnly()
  {
    // Play.Bare is used because only the two objects made here take part.
    using (Play.Bare())
    {
      Listener subscribed = new GameObject("Subscribed").AddComponent<Listener>();
      Listener other = new GameObject("Other").AddComponent<Listener>();
      GameUtility.SubscribeToMessages(subscribed.gameObject);
      // Subscribing twice still delivers one message per broadcast, since Heard ends at 1.
      GameUtility.SubscribeToMessages(subscribed.gameObject);

      GameUtility.BroadcastMessage(OnGameStartHandler.EventName, new OnGameStartHandler(null));
      // Unsubscribed before the second broadcast, so that one is not heard.
      GameUtility.UnsubscribeFromMessages(subscribed.gameObject);
      GameUtility.BroadcastMessage(OnGameStartHandler.EventName, new OnGameStartHandler(null));

      Assert.Equal(1, subscribed.Heard);
      // An object never subscribed hears nothing, though it has the same handler.
      Assert.Equal(0, other.Heard);

      // Subscribed again so the kaboom broadcast reaches Listener, whose handler's subscription is
      // refused with exactly one exception recorded by Host.
      GameUtility.SubscribeToMessages(subscribed.gameObject);
      GameUtility.BroadcastMessage(OnKaboomEventHandler.EventName, new OnKaboomEventHandler(null));
      Assert.Contains("Unable to subscribe to messages while broadcasting", Assert.Single(Host.Exceptions));
      Host.Exceptions.Clear();
      // Unsubscribed after the check, which leaves no subscription behind.
      GameUtility.UnsubscribeFromMessages(subscribed.gameObject);
    }
  }

  [Fact]
  public void J2_OptionsKeepMuteResetProgressAndShowAboutAndHelp()
  {
    using (Play play = Play.Start())
    {
      // Progress of each kind is set first, so the reset can be seen to clear all of it.
      GlobalsManager globals = GlobalsManager.Instance;
      globals.SetLevelComplete(3, true);
      globals.SetLevelHasStar(3, true);
      globals.CurrentTier = 3;
      globals.Tutorial7Complete = true;
      globals.NickOfTimeCount = 3;
      globals.SetAchievementProgress("grp.Achievement_Stars01", 50f);
      play.Do("tap OptionsButton.png");
      play.Do("tap MusicButton.png");
      play.Do("tap SFXButton.png");
      Assert.True(play.Shows("MusicMuteButton.png"));
      Assert.True(play.Shows("SFXMuteButton.png"));

      play.Do("tap ResetButton.png");
      Assert.True(play.Shows("YesButton.png"));
      // No leaves progress as it was.
      play.Do("tap NoButton.png");
      Assert.True(globals.GetLevelComplete(3));
      play.Do("tap ResetButton.png");
      play.Do("tap YesButton.png");
      Assert.False(globals.GetLevelComplete(3));
      Assert.False(globals.GetLevelHasStar(3));
      // The reset puts the tier back to 1 and the counts to 0, not only the level flags.
      Assert.Equal(1, globals.CurrentTier);
      Assert.False(globals.Tutorial7Complete);
      Assert.Equal(0, globals.NickOfTimeCount);
      Assert.Equal(0f, globals.GetAchievementProgress("grp.Achievement_Stars01"));
      // The options screen is still shown after the reset.
      Assert.True(play.Shows("HelpButton.png"));

      // Help shows three tutorial pages, each tapped to move on. After the third, the options
      // screen returns.
      play.Do("tap HelpButton.png");
      Assert.True(play.Shows("Tut_01.png"));
      play.Do("tap Tut_01.png");
      play.Do("tap Tut_02.png");
      play.Do("tap Tut_03.png");
      Assert.True(play.Shows("AboutButton.png"));

      play.Do("tap AboutButton.png");
      Assert.True(play.Shows("Backing.png"));

      // After a relaunch the music mute is still set.
      play.Relaunch();
      play.Do("tap OptionsButton.png");
      Assert.True(play.Shows("MusicMuteButton.png"));
      play.Do("tap BackButton.png");
      Assert.True(play.Shows("PlayButton.png"));
    }
  }

  [Fact]
  public void J3_CreditsCycleWithTheirMusicAndATapReturns()
  {
    using (Play play = Play.Start())
    {
      play.Do("tap CreditsButton.png");
      Assert.True(play.ShowsText("Design"));
      // After seven seconds the credits have moved from Design to Programming.
      play.Wait(7f);
      Assert.True(play.ShowsText("Programming"));
      Assert.False(play.ShowsText("Design"));
      Assert.Contains(play.Screen(), l => l.StartsWith("sound CreditsTheme"));

      // A tap on the backing returns to the menu, and after five seconds the menu theme is
      // playing.
      play.Do("tap Backing.png");
      Assert.True(play.Shows("PlayButton.png"));
      play.Wait(5f);
      Assert.Contains(play.Screen(), l => l.StartsWith("sound MenuTheme"));
    }
  }

  [Fact]
  public void J4_BadgesShowPrizesSwipeAndReportTheirAchievement()
  {
    using (Play play = Play.Start())
    {
      // Two completed levels give two prizes to swipe between.
      GlobalsManager.Instance.SetLevelComplete(1, true);
      GlobalsManager.Instance.SetLevelComplete(2, true);
      play.Do("tap AchievementsButton.png");
      Assert.Contains("sprite Level_001_Prize_Small.png 512 -384", play.Screen());
      Assert.True(play.Shows("Level_001_PrizeTitle.png"));
      Assert.True(play.Shows("Level_001_PrizeDesc.png"));
      Assert.Equal(100f, GlobalsManager.Instance.GetAchievementProgress("Achivement_Badges"));

      // A 160-pixel drag to the left centres the next badge once it settles.
      play.Do("drag 612 -384 452 -384");
      play.Wait(3f);
      Assert.Contains("sprite Level_002_Prize_Small.png 512 -384", play.Screen());
      Assert.True(play.Shows("Level_002_PrizeTitle.png"));

      // Two rightward drags in a row leave the NoPrizeYet badge centred. The order is NoPrizeYet,
      // then level 1, then level 2.
      play.Do("drag 412 -384 572 -384");
      play.Do("drag 412 -384 572 -384");
      play.Wait(3f);
      Assert.Contains("sprite NoPrizeYet_Badge.png 512 -384", play.Screen());

      // A drag of two badge widths, held still before release, moves two badges.
      play.Do("drag 700 -384 300 -384");
      play.Wait(6f);
      // Two badges on from NoPrizeYet is level 2's prize.
      Assert.Contains("sprite Level_002_Prize_Small.png 512 -384", play.Screen());

      play.Do("tap BackButton.png");
      Assert.True(play.Shows("PlayButton.png"));
    }
  }

  [Fact]
  public void J5_TheLevelGridShowsStarsAndLocksAndSwipesBetweenTiers()
  {
    using (Play play = Play.Start())
    {
      GlobalsManager.Instance.SetLevelHasStar(2, true);
      play.Do("tap PlayButton.png");
      Assert.True(play.ShowsText("01"));
      // Level 2's star is drawn on its grid cell.
      Assert.Contains("sprite Star.png 250 -470", play.Screen());
      Assert.False(play.Shows("LockedTrue.png"));

      // A short drag springs back; a long one moves to the next tier and saves it.
      play.Do("drag 600 -300 560 -300");
      // The 40-pixel drag springs back, so 01 is still shown.
      play.Wait(2f);
      Assert.True(play.ShowsText("01"));
      // A 300-pixel drag hides 01 at once. After it settles, tier 2 shows 08 and CurrentTier is
      // saved as 2.
      play.Do("drag 700 -300 400 -300");
      play.Wait(0.1f);
      Assert.False(play.ShowsText("01"));
      play.Wait(2f);
      Assert.True(play.ShowsText("08"));
      Assert.Equal(2, GlobalsManager.Instance.CurrentTier);

      // Past the third tier, levels after NextLevel are locked and only play their sound.
      GlobalsManager.Instance.SetLevelComplete(21, true);
      GlobalsManager.Instance.SetLevelComplete(22, true);
      // Two more long drags from tier 2 move on two tiers, to the one showing 22.
      play.Do("drag 700 -300 400 -300");
      play.Wait(2f);
      play.Do("drag 700 -300 400 -300");
      play.Wait(2f);
      Assert.True(play.ShowsText("22"));
      Assert.Equal(5, play.Screen().Count(l => l.StartsWith("sprite LockedTrue.png")));
      // This tap lands on a locked cell: only the locked sound plays, and the grid stays.
      play.Do("tap 900 -400");
      Assert.True(play.Logged("sfx ButtonLocked"));
      Assert.True(play.ShowsText("28"));

      play.Do("tap BackButton.png");
      Assert.True(play.Shows("PlayButton.png"));
    }
  }

  [Fact]
  public void J6_ChoosingAnOpenLevelShowsLoadingAndLoadsItsChapter()
  {
    using (Play play = Play.Start())
    {
      play.Do("tap PlayButton.png");
      // The level is chosen with raw Began and Ended touches through Host.Step. The touch's y is
      // written as 768 - 400 for the grid point at -400.
      Host.Step(new Touch { phase = TouchPhase.Began, position = new Vector2(250, 768 - 400) });
      Host.Step(new Touch { phase = TouchPhase.Ended, position = new Vector2(250, 768 - 400) });
      play.Wait(0.2f);
      Assert.Contains(play.Screen(), l => l.StartsWith("sprite loading_"));
      play.Wait(1f);
      // The cell at x 250 is level 2, where J5 draws its star, so LoadLevel is 2 and chapter 1's
      // scene loads.
      Assert.True(play.Logged("scene Level_Tier1"));
      Assert.Equal(2, GlobalsManager.Instance.LoadLevel);
      Assert.True(play.ShowsText("Level 2"));
    }
  }
}
