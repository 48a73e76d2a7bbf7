/*
 * Shows the in-game pause overlay when an OnRequestPause message arrives with Pause set. Its
 * buttons resume, restart the level, leave for the FE scene or toggle audio. The overlay's sprites
 * and buttons are children of one UIAbsoluteLayout, while its four text lines live on the screen
 * manager's shared UIText objects and must be deleted from them by index. Resume and restart both
 * delete the text before removing the layout and nulling it. HalfMute is turned on while the
 * overlay is up and off when leaving it. Restart shows a loading animation and waits half a second
 * in a coroutine before broadcasting the reset and load messages.
 */
using UnityEngine;
using System.Collections;

public class Pause : MonoBehaviour
{
public ScreenManager screenManager;
/// <summary>
/// Replaced with "Chapter " plus the tier each time the overlay opens, before it is shown.
/// </summary>
public string TierText = "Chapter 01: The City";
public Vector3 BackgroundPosition = Vector3.zero;
public Vector3 ResumeButtonPosition = Vector3.zero;
public Vector3 MusicButtonPosition = Vector3.zero;
public Vector3 SFXButtonPosition = Vector3.zero;
public Vector3 RedoButtonPosition = Vector3.zero;
public Vector3 GridButtonPosition = Vector3.zero;
public Vector3 LoadingPosition = Vector3.zero;

public Vector3 LevelTitleTextPosition = Vector3.zero;
public Vector3 LevelTierTextPosition = Vector3.zero;
public Vector3 ClearSpaceTitlePosition = Vector3.zero;
public Vector3 ClearSpaceValuePosition = Vector3.zero;
public Vector3 WinSizePosition = Vector3.zero;
	
private UIToolkit _Toolkit;
/// <summary>
/// The level from the pause request, sent back in OnRequestPause when resuming.
/// </summary>
private int level;
private UIAbsoluteLayout _MainLayout = null;
private UISprite _Background = null;
private UIButton _ResumeButton = null;
private UIButton _MusicButton = null;
private UIButton _SFXButton = null;
private UIButton _RedoButton = null;	
private UIButton _GridButton = null;
private UISprite _Loading = null;
private UISprite winSizeImage = null;

/// <summary>
/// Borrowed from ScreenManager when the overlay opens; only the text instances added here are
/// deleted from them.
/// </summary>
private UIText text = null;
private UIText textLarge = null;

/// <summary>
/// Each instance must be deleted from the UIText it was added to: the title and clear-space value
/// from textLarge, the tier and clear-space label from text.
/// </summary>
private UITextInstance levelTitleText = null;
private UITextInstance levelTierText = null;
private UITextInstance clearSpaceTitleText = null;
private UITextInstance clearSpaceValueText = null;	

private void Start()
{
  // Registers this GameObject for GameUtility broadcasts; OnDestroy undoes it.
  GameUtility.SubscribeToMessages(this.gameObject);
  
  this._Toolkit = this.GetComponent(typeof(UIToolkit)) as UIToolkit;
}
	
protected void OnDestroy()
{
  GameUtility.UnsubscribeFromMessages(this.gameObject);
}

private void SetPositions()
{
  // Null while the overlay is closed, in which case there are no sprites to move.
  if(this._MainLayout != null)
  {
    _Background.localPosition = BackgroundPosition;
    _ResumeButton.localPosition = ResumeButtonPosition;
    _MusicButton.localPosition = MusicButtonPosition;
    _SFXButton.localPosition = SFXButtonPosition;
    _RedoButton.localPosition = RedoButtonPosition;
    _GridButton.localPosition = GridButtonPosition;
  }
}
	
private void OnResumePlay(UIButton sender)
{
  AudioManager.Instance.HalfMute = false;
  AudioManager.Instance.PlaySfx(Sfx.ButtonUp);

  // The text instances are not layout children, so they are deleted by index here; removeChildren
  // below clears only sprites and buttons.
  this.textLarge.deleteText(this.levelTitleText.textIndex);
  this.text.deleteText(this.levelTierText.textIndex);
  this.text.deleteText(this.clearSpaceTitleText.textIndex);
  this.textLarge.deleteText(this.clearSpaceValueText.textIndex);
      
  this._MainLayout.removeChildren(true);
  this._MainLayout = null;
  
  // Tells listeners to unpause, passing back the level stored when the overlay opened.
  GameUtility.BroadcastMessage(OnRequestPauseEventHandler.EventName, new OnRequestPauseEventHandler(this.gameObject, false, this.level));
}
	
private void OnToggleMute(UIButton sender)
{
  AudioManager.Instance.Mute = !AudioManager.Instance.Mute;
  // Unmuting sets HalfMute again, matching the value it had when the overlay opened; muting leaves
  // it unchanged.
  if(!AudioManager.Instance.Mute)
  {
    AudioManager.Instance.HalfMute = true;
  }
	
  // Button art is fixed at creation, so the button is replaced and given its handler and position
  // again.
  this._MainLayout.removeChild(this._MusicButton, true);
  
  string[] names = this.GetMusicButtonName();
  this._MusicButton = UIButton.create(this._Toolkit, names[0], names[1], 0, 0);
  this._MusicButton.centerize();
  this._MusicButton.onTouchUpInside += OnToggleMute;
  this._MainLayout.addChild(this._MusicButton);
  
  this._MusicButton.localPosition = this.MusicButtonPosition;
}

private void OnToggleMuteSFX(UIButton sender)
{
  AudioManager.Instance.MuteSFX = !AudioManager.Instance.MuteSFX;
  if(!AudioManager.Instance.MuteSFX)
  {
    AudioManager.Instance.HalfMute = true;
  }
  
  this._MainLayout.removeChild(this._SFXButton, true);
  
  string[] names = this.GetSFXButtonName();
  this._SFXButton = UIButton.create(this._Toolkit, names[0], names[1], 0, 0);
  this._SFXButton.centerize();
  this._SFXButton.onTouchUpInside += OnToggleMuteSFX;
  this._MainLayout.addChild(this._SFXButton);
  
  this._SFXButton.localPosition = this.SFXButtonPosition;
}

private void OnQuitGame(UIButton sender)
{
  AudioManager.Instance.HalfMute = false;
  AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
  // Loads the scene named FE directly; no text teardown or unpause message is sent first.
  Application.LoadLevel ("FE");
}

private IEnumerator DoLoadLevel(int nextLevel)
{
  yield return new WaitForSeconds(0.5f);
  // A Resume or an earlier Redo in the meantime has already torn the overlay down.
  if(this._MainLayout == null)
  {
    yield break;
  }

  // Same teardown as OnResumePlay, but followed by reset and load messages instead of an unpause.
  this.textLarge.deleteText(this.levelTitleText.textIndex);
  this.text.deleteText(this.levelTierText.textIndex);
  this.text.deleteText(this.clearSpaceTitleText.textIndex);
  this.textLarge.deleteText(this.clearSpaceValueText.textIndex);
  
  this._MainLayout.removeChildren(true);
  this._MainLayout = null;
  
  // The reset goes out before the load request for nextLevel.
  GameUtility.BroadcastMessage(OnGameResetEventHandler.EventName, new OnGameResetEventHandler(this.gameObject));
  GameUtility.BroadcastMessage(OnLoadLevelEventHandler.EventName, new OnLoadLevelEventHandler(this.gameObject, nextLevel));
}

private void LoadLevel(UIButton sender, int nextLevel)
{
  AudioManager.Instance.HalfMute = false;
  AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
  // The loading sprite is a layout child, so the teardown in DoLoadLevel removes it together with
  // the overlay.
  this._Loading = UISprite.create(this._Toolkit, "loading_1.png", 0, 0, 1);
  this._MainLayout.addChild(this._Loading);
  this._Loading.localPosition = LoadingPosition;
  string[] names = new string[8];
  // Builds the frame names loading_1.png to loading_8.png; for example, i = 0 gives loading_1.png.
  for(int i = 0;i < 8;++i)
  {
    names[i] = string.Format("loading_{0}.png", i + 1);
  }
  UISpriteAnimation animation = this._Loading.addSpriteAnimation("Default", 1,
    names);
  this._Loading.playSpriteAnimation(animation, 100);
  
  // The coroutine runs on this MonoBehaviour, so it stops if this GameObject is destroyed or
  // deactivated first.
  this.StartCoroutine(DoLoadLevel(nextLevel));
}

private string[] GetMusicButtonName()
{
  if(!AudioManager.Instance.Mute)
  {
    return new string[] { "MusicButton.png", "MusicButtonHighlight.png" };
  }
  
  return new string[] { "MusicMuteButton.png", "MusicMuteButtonHighlight.png" };
}

private string[] GetSFXButtonName()
{
  if(!AudioManager.Instance.MuteSFX)
  {
    return new string[] { "SFXButton.png", "SFXButtonHighlight.png" };
  }
	
  return new string[] { "SFXMuteButton.png", "SFXMuteButtonHighlight.png" };
}

private string GetIconFromWinSize(int width, int height)
{
  // Only square targets from 3x3 to 8x8 have an icon; 5 by 5 gives "5x5.png", while 4 by 6 or 9 by
  // 9 logs an error and returns an empty name.
  if(width == 3 && height == 3)
  {
    return "3x3.png";
  }
  if(width == 4 && height == 4)
  {
    return "4x4.png";
  }
  if(width == 5 && height == 5)
  {
    return "5x5.png";
  }
  if(width == 6 && height == 6)
  {
    return "6x6.png";
  }
  if(width == 7 && height == 7)
  {
    return "7x7.png";
  }
  if(width == 8 && height == 8)
  {
    return "8x8.png";
  }
  Debug.LogError("Unknown level win size of " + width + "x" + height);
  return string.Empty;
}

private void OnRequestPauseEvent(OnRequestPauseEventHandler eventArgs)
{

  // Only a request with Pause set builds the overlay; an unpause request does nothing here.
  if(eventArgs.Pause)
  {
    AudioManager.Instance.HalfMute = true;
    
    level = eventArgs.Level;
    this._MainLayout = new UIAbsoluteLayout();
    // Shared header texts from ScreenManager; the screenManager field is never looked up here, so
    // it must already be assigned when a pause arrives.
    text = screenManager.FETextHeaderBlack;
    textLarge = screenManager.FETextHeaderLargeBlack;
    
    this._Background = UISprite.create(this._Toolkit, "Overlay.png", 0, 0, 0);
    this._Background.centerize();
    this._MainLayout.addChild(this._Background);
    
    //Pause button, stays at game
    this._ResumeButton = UIButton.create(this._Toolkit, "PausePlayButton.png", "PausePlayButtonHighlight.png", 0, 0);
    this._ResumeButton.centerize();
    this._MainLayout.addChild(this._ResumeButton);
     
    //Mute button
    string[] names = this.GetMusicButtonName();
    this._MusicButton = UIButton.create(this._Toolkit, names[0], names[1], 0, 0);
    this._MusicButton.centerize();
    this._MusicButton.onTouchUpInside += OnToggleMute;
    this._MainLayout.addChild(this._MusicButton);
    
    names = this.GetSFXButtonName();
    this._SFXButton = UIButton.create(this._Toolkit, names[0], names[1], 0, 0);
    this._SFXButton.centerize();
    this._SFXButton.onTouchUpInside += OnToggleMuteSFX;
    this._MainLayout.addChild(this._SFXButton);
    
    //Repeat Button
    this._RedoButton = UIButton.create(this._Toolkit, "RedoButton.png", "RedoButtonHighlight.png", 0, 0);
    this._RedoButton.centerize();
    this._MainLayout.addChild(this._RedoButton);
    this._RedoButton.onTouchUpInside += (UIButton s) =>
      {
        AudioManager.Instance.HalfMute = false;
        // Uses the level from this pause request, so Redo restarts the same level; LoadLevel also
        // clears HalfMute.
        this.LoadLevel(s, eventArgs.Level);
      };
      
    //Grid Button, go to menu
    this._GridButton = UIButton.create(this._Toolkit, "GridButton.png", "GridButtonHighlight.png", 0, 0);
    this._GridButton.centerize();
    this._GridButton.onTouchUpInside += this.OnQuitGame;
    this._MainLayout.addChild(this._GridButton);

    this._ResumeButton.onTouchUpInside += this.OnResumePlay;

    winSizeImage = UISprite.create(_Toolkit, GetIconFromWinSize(MapManager.Instance.Data.MinWidthToWin, MapManager.Instance.Data.MinHeightToWin), 0, 0);
    winSizeImage.centerize();
    this._MainLayout.addChild (winSizeImage);
    winSizeImage.localPosition = WinSizePosition;

    // The title reads "Level " plus LevelNumber, for example "Level 12".
    this.levelTitleText = textLarge.addTextInstance("Level "+ MapManager.Instance.Data.LevelNumber.ToString(), 0, 0, 1.0f, -3, Color.black,
      UITextAlignMode.Center, UITextVerticalAlignMode.Top);
    this.levelTitleText.localPosition = LevelTitleTextPosition;
    
    // A GetTier() result of 0 gives "Chapter 1".
    TierText = "Chapter " + (MapManager.Instance.Data.GetTier() + 1);
    this.levelTierText = text.addTextInstance(
      TierText, 0, 0, 1.0f, -3, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
    this.levelTierText.localPosition = LevelTierTextPosition;
    
    this.clearSpaceTitleText = text.addTextInstance(
      "Clear a space of", 0, 0, 1.0f, -3, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
    this.clearSpaceTitleText.localPosition = ClearSpaceTitlePosition;

    // Reads like "4X4" for a 4 by 4 target, matching the icon chosen above.
    this.clearSpaceValueText = textLarge.addTextInstance(
      string.Format("{0}X{1}",MapManager.Instance.Data.MinWidthToWin, MapManager.Instance.Data.MinHeightToWin), 0, 0, 1.0f, -3, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
    this.clearSpaceValueText.localPosition = ClearSpaceValuePosition;
    // Runs last because it positions the six main elements created above; the icon and the texts
    // were placed as they were made.
    this.SetPositions();
  }
}
}
