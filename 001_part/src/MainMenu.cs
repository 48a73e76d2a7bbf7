/*
 * Builds the main menu from four centred buttons in one layout; each button plays a sound and
 * pushes a different screen onto the screen manager. Start creates and positions the buttons, then
 * may request a fullscreen ad. OnDestroy may start a sign-in, detaches the ad handlers and frees
 * the layout. Two static flags limit the ad request and the sign-in attempt to at most once across
 * every instance of this menu.
 */
using System;
using System.Linq;
using UnityEngine;

public class MainMenu : MonoBehaviour, IScreen
{
	#region Member variables
	public Vector3 PlayButtonPosition = Vector3.zero;
	public Vector3 SettingsButtonPosition = Vector3.zero;
	public Vector3 AchievementsButtonPosition = Vector3.zero;
	public Vector3 CreditsButtonPosition = Vector3.zero;

	private ScreenManager screenManager;
	private UIToolkit toolkit;
	private UIAbsoluteLayout mainLayout;
	private UIButton playButton;
	private UIButton settingsButton;
	private UIButton achievementsButton;
	private UIButton creditsButton;
	/// <summary>
	/// Static, so later menu instances skip the ad; it is set only when an ad is actually
	/// requested, so in the full version it stays false.
	/// </summary>
	private static bool displayedAd = false;

	/// <summary>
	/// Static, so sign-in is attempted at most once even though every menu instance runs OnDestroy.
	/// </summary>
	private static bool triedToSignIn = false;

	
	//Mobclix integration
	String mobclixAppId = "YOUR_MOBCLIX_APP_ID";
	float mobclixRefreshTime = 60F;
	
	#endregion
	#region Member functions
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// Fetched in Awake so both references exist before Start builds the buttons and before any
		// press reaches a handler.
		toolkit = GetComponent<UIToolkit>();
		
		{
			object ov = FindObjectOfType(typeof(ScreenManager));
			screenManager = ov as ScreenManager;
		}
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		mainLayout = new UIAbsoluteLayout();
		
		playButton = UIButton.create(toolkit, "PlayButton.png", "PlayButtonHighlight.png", 0, 0, -1);
		playButton.centerize();
		mainLayout.addChild(playButton);
		
		settingsButton = UIButton.create(toolkit, "OptionsButton.png", "OptionsButtonHighlight.png", 0, 0, -1);
		settingsButton.centerize();
		mainLayout.addChild(settingsButton);
		
		achievementsButton = UIButton.create(toolkit, "AchievementsButton.png", "AchievementsButtonHighlight.png", 0, 0, -1);
		achievementsButton.centerize();
		mainLayout.addChild(achievementsButton);
		
		creditsButton = UIButton.create(toolkit, "CreditsButton.png", "CreditsButtonHighlight.png", 0, 0, -1);
		creditsButton.centerize();
		mainLayout.addChild(creditsButton);
		
		playButton.onTouchUpInside += new UIButton.UIButtonTouchUpInside(Play);
		settingsButton.onTouchUpInside += new UIButton.UIButtonTouchUpInside(Settings);
		achievementsButton.onTouchUpInside += new UIButton.UIButtonTouchUpInside(Achievements);
		creditsButton.onTouchUpInside += new UIButton.UIButtonTouchUpInside(Credits);
		
		// Runs only after all four buttons exist, since SetUIPositions sets the position of each
		// one.
		SetUIPositions();
		
		RunFullscreenAd();
	}	
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		// Sign-in is tried only when leaving the menu, and only on the first exit where the player
		// is not yet authenticated.
		if(!GameCenterHandler.Instance.IsPlayerAuthenticated && !MainMenu.triedToSignIn)
		{
			MainMenu.triedToSignIn = true;
			GameCenterHandler.Instance.AuthenticatePlayer();
		}
		
		// Also called when the ad is dismissed; calling it here detaches the handlers from the
		// static events even if no dismissal came, so they stop referring to this destroyed menu.
		DoneAd();
		mainLayout.removeChildren(true);
		mainLayout = null;
	}
	
	
	
	/// <summary>
	/// Sets the UI positions.
	/// </summary>
	private void SetUIPositions()
	{
		playButton.localPosition = PlayButtonPosition;
		settingsButton.localPosition = SettingsButtonPosition;
		achievementsButton.localPosition = AchievementsButtonPosition;
		creditsButton.localPosition = CreditsButtonPosition;
	}
	
	/// <summary>
	/// Play the specified sender.
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	private void Play(UIButton sender)
	{
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
		
		screenManager.PushScreen(ScreenIDs.LevelGrid);
	}
	
	/// <summary>
	/// Settings the specified sender.
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	private void Settings(UIButton sender)
	{
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
		
		screenManager.PushScreen(ScreenIDs.Options);
	}
	
	/// <summary>
	/// Achievements the specified sender.
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	private void Achievements(UIButton sender)
	{
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
		
		screenManager.PushScreen(ScreenIDs.Badge);
	}
	
	/// <summary>
	/// Credits the specified sender.
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	private void Credits(UIButton sender)
	{
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
		
		screenManager.PushScreen(ScreenIDs.Credits);
	}
	
	/// <summary>
	/// Runs the fullscreen ad.
	/// </summary>
	private void RunFullscreenAd()
	{
		Debug.Log("Requesing fullscreen ad from mobclix");
		// Checked on every Start; in the full version no ad is ever requested.
		if(!displayedAd && !GlobalsManager.Instance.IsFullVersion)
		{
			displayedAd = true;
			
			// Handlers are attached before the request so a failure is logged and a dismissal
			// detaches both handlers through DoneAd.
			MobclixAndroidManager.fullScreenAdDidFailEvent += AdFailedToLoad;
			MobclixAndroidManager.fullScreenAdDismissedEvent += DoneAd;
			MobclixAndroid.requestAndDisplayFullScreenAd();
		}
	}
	
	/// <summary>
	/// Ads the failed to load.
	/// </summary>
	/// <param name='msg'>
	/// Message.
	/// </param>
	private void AdFailedToLoad(string msg)
	{
		Debug.Log("Ad failed to load: " + msg);
	}
	
	/// <summary>
	/// Dones the ad.
	/// </summary>
	private void DoneAd()
	{
		MobclixAndroidManager.fullScreenAdDidFailEvent -= AdFailedToLoad;
		MobclixAndroidManager.fullScreenAdDismissedEvent -= DoneAd;
	}
	#endregion
}
