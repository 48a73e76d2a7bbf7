using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Levels;

/// <summary>
/// Intro card showing the goal for a level. It waits for the level to finish loading before
/// offering the Play button.
/// </summary>
public class LevelIntro : MonoBehaviour
{
	#region Member variables
	public Vector3 OverlayPosition = Vector3.zero;
	public Vector3 LevelTitleTextPosition = Vector3.zero;
	public Vector3 LevelTierTextPosition = Vector3.zero;
	public Vector3 ClearSpaceTitlePosition = Vector3.zero;
	public Vector3 ClearSpaceValuePosition = Vector3.zero;
	public Vector3 WinSizePosition = Vector3.zero;
	public Vector3 PlayButtonPosition = Vector3.zero;
	public Vector3 LoadingPosition = Vector3.zero;
	
	private ScreenManager screenManager;
	private UIToolkit toolkit;
	private UIAbsoluteLayout mainLayout;
	private UIText text;
	private UIText textLarge;
	private UITextInstance levelTitleText;
	private UITextInstance levelTierText;
	private UITextInstance clearSpaceTitleText;
	private UITextInstance clearSpaceValueText;
	
	private UISprite overlayImage;
	private UISprite winSizeImage;
	private UIButton playButton;
	private UISprite loading;
	private UISpriteAnimation loadingAnim;
	
	public string TierText = "Chapter 01: The City";
	public float LoadDelay = 1.0f;
	#endregion
	#region Member functions
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		GameUtility.SubscribeToMessages(gameObject);
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	protected void OnDestroy()
	{
		GameUtility.UnsubscribeFromMessages(gameObject);
	}
	
	/// <summary>
	/// Dos the continue to game.
	/// </summary>
	/// <returns>
	/// The continue to game.
	/// </returns>
	private IEnumerator DoContinueToGame()
	{
		yield return new WaitForSeconds(LoadDelay);
		
		// Each text instance is deleted from the UIText that created it. Title and value came from
		// textLarge, the others from text.
		textLarge.deleteText(levelTitleText.textIndex);
		text.deleteText(levelTierText.textIndex);
		text.deleteText(clearSpaceTitleText.textIndex);
		textLarge.deleteText(clearSpaceValueText.textIndex);
		
		mainLayout.removeChildren(true);
		
		// Send other msg to scripts...
		GameUtility.BroadcastMessage(OnGameStartHandler.EventName, new OnGameStartHandler(gameObject));
	}
	
	/// <summary>
	/// Raises the continue event.
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	private void OnContinue(UIButton sender)
	{
		// Remove attach listener
		playButton.onTouchUpInside -= OnContinue;
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
				
		StartCoroutine(DoContinueToGame());
	}
	
	/// <summary>
	/// Dos the display continue.
	/// </summary>
	/// <returns>
	/// The display continue.
	/// </returns>
	private IEnumerator DoDisplayContinue()
	{
		if(!GlobalsManager.Instance.IsFullVersion)
		{
			MobclixAndroid.hideBanner(true);
		}
		
		// Waits for a pending level load, so assets left over from the menu can be freed before
		// play begins.
		yield return GlobalsManager.Instance.LoadingAsyncResource;
		yield return Resources.UnloadUnusedAssets();
		
		// Clearing this after the load marks that no async load is still pending.
		GlobalsManager.Instance.LoadingAsyncResource = null;
		
		toolkit.removeElement(loading);
		GlobalsManager.Instance.LoadingFromFE = false;
		
		// Add Continue
		playButton = UIButton.create(toolkit, "PlayButton.png", "PlayButtonHighlight.png", 0, 0, -1);
		playButton.centerize();
		
		playButton.onTouchUpInside += OnContinue;
		
		mainLayout.addChild(playButton);
		
		// Move elements
		playButton.localPosition = PlayButtonPosition;
	}
	#endregion
	#region OnTouchDown slot
	/// <summary>
	/// Inits the level.
	/// </summary>
	public void InitializeLevel(LevelBase levelData)
	{
		toolkit = GetComponent<UIToolkit>();
		
		{
			object ov = FindObjectOfType(typeof(ScreenManager));
			screenManager = ov as ScreenManager;
		}
		
		text = screenManager.FETextHeaderBlack;	// Small, local
		textLarge = screenManager.FETextHeaderLargeBlack;	// Huge, global
		
		mainLayout = new UIAbsoluteLayout();
		
		overlayImage = UISprite.create(toolkit, "IntroOverlay.png", 0, 0, 0);
		overlayImage.centerize();
		mainLayout.addChild(overlayImage);
		overlayImage.localPosition = OverlayPosition;
		
		// Overlay
		winSizeImage = UISprite.create(toolkit, GetIconFromWinSize(levelData.MinWidthToWin, levelData.MinHeightToWin), 0, 0, -1);
		winSizeImage.centerize();
		mainLayout.addChild(winSizeImage);
		winSizeImage.localPosition = WinSizePosition;
		
		// Level text
		levelTitleText = textLarge.addTextInstance("Level " + levelData.LevelNumber.ToString(), 0.0f, 0.0f, 1.0f, -3, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.TOP);
		levelTitleText.localPosition = LevelTitleTextPosition;
		
		// Chapter Text
		TierText = "Chapter " + (levelData.GetTier() + 1);
		levelTierText = text.addTextInstance(TierText, 0.0f, 0.0f, 1.0f, -3, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.TOP);
		levelTierText.localPosition = LevelTierTextPosition;
		
		// Clear space text
		clearSpaceTitleText = text.addTextInstance("Clear a space of", 0.0f, 0.0f, 1.0f, -3, Color.black, UITextAlignMode.LEFT, UITextVerticalAlignMode.TOP);
		clearSpaceTitleText.localPosition = ClearSpaceTitlePosition;
		
		clearSpaceValueText = textLarge.addTextInstance(string.Format("{0}X{1}", levelData.MinWidthToWin, levelData.MinHeightToWin), 0.0f, 0.0f, 1.0f, -3, Color.black, UITextAlignMode.LEFT, UITextVerticalAlignMode.TOP);
		clearSpaceValueText.localPosition = ClearSpaceValuePosition;
		
		loading = UISprite.create(toolkit, "loading_1.png", 0, 0, 1);
		loading.localPosition = LoadingPosition;		
		
		
		StartCoroutine(DoDisplayContinue());
	}
	
	/// <summary>
	/// Gets the icon from size of the win.
	/// </summary>
	/// <returns>
	/// The icon from win size.
	/// </returns>
	/// <param name='width'>
	/// Width.
	/// </param>
	/// <param name='height'>
	/// Height.
	/// </param>
	private string GetIconFromWinSize(int width, int height)
	{
		// Only square goals from 3x3 to 8x8 have an icon. Any other size is logged and gets an
		// empty sprite name.
		if((width == 3) && (height == 3))
		{
			return "3x3.png";
		}
		else if((width == 4) && (height == 4))
		{
			return "4x4.png";
		}
		else if((width == 5) && (height == 5))
		{
			return "5x5.png";
		}
		else if((width == 6) && (height == 6))
		{
			return "6x6.png";
		}
		else if((width == 7) && (height == 7))
		{
			return "7x7.png";
		}
		else if((width == 8) && (height == 8))
		{
			return "8x8.png";
		}
		
		Debug.LogError("Unknown level win size of " + width.ToString() + "x" + height.ToString());
		return string.Empty;
	}
	#endregion
}
