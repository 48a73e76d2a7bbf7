/*
 * Runs the options screen: an overlay with back, music and sound-effect toggles, plus three shared
 * button slots. The slots switch between the normal menu, a reset confirmation and a three-page
 * tutorial. Everything is a child of one UIAbsoluteLayout, so each mode change removes the slot
 * buttons before creating new ones at the inspector-set positions. The mute toggles flip the flag
 * on AudioManager and then rebuild their button, because its art is chosen once at creation.
 * Navigation goes through the ScreenManager found in the scene.
 */
using UnityEngine;

public class Options : MonoBehaviour, IScreen
{
/// <summary>
/// Inspector-set positions, applied after each sprite is centred; the slot buttons reuse
/// Button1Position to Button3Position in every mode.
/// </summary>
public Vector3 BackgroundPosition = new Vector3(512.0f,382.0f,0.0f);
public Vector3 ReturnButtonPosition = Vector3.zero;
public Vector3 MusicButtonPosition = Vector3.zero;
public Vector3 SfxButtonPosition = Vector3.zero;
public Vector3 TutorialButtonPosition = Vector3.zero;
public Vector3 Button1Position = Vector3.zero;
public Vector3 Button2Position = Vector3.zero;
public Vector3 Button3Position = Vector3.zero;
	
private ScreenManager screenManager
  = null;
private UIToolkit toolkit
  = null;
private UIAbsoluteLayout mainLayout
  = null;
private UISprite background
  = null;
private UIButton returnButton
  = null;
private UIButton musicButton
  = null;
private UIButton sfxButton
  = null;
/// <summary>
/// The slot buttons are replaced on every mode switch, so a held reference is only valid until the
/// next switch.
/// </summary>
public UIButton button1
  = null;
public UIButton button2
  = null;
public UIButton button3
  = null;
public UIButton tutorial
  = null;
private void Start()
{
  // UIToolkit must sit on the same GameObject, because every sprite and button here is created
  // from it.
  this.toolkit = this.GetComponent<UIToolkit>();
  this.screenManager = GameObject.FindObjectOfType(typeof(ScreenManager)) as ScreenManager;
	
  this.mainLayout = new UIAbsoluteLayout();
	
  this.background = UISprite.create(this.toolkit, "Overlay.png", 0, 0, 0);
  this.background.centerize();
  this.mainLayout.addChild(this.background);
	
  this.returnButton = UIButton.create(this.toolkit, "BackButton.png", "BackButtonHighlight.png", 0, 0);
  this.returnButton.centerize();
  this.returnButton.onTouchUpInside += OnBack;
  this.mainLayout.addChild(this.returnButton);
	
  string[] names = this.GetMusicButtonName();
  this.musicButton = UIButton.create(this.toolkit, names[0], names[1], 0, 0);
  this.musicButton.centerize();
  this.musicButton.onTouchUpInside += OnToggleMute;
  this.mainLayout.addChild(this.musicButton);
	
  names = this.GetSFXButtonName();
  this.sfxButton = UIButton.create(this.toolkit, names[0], names[1], 0, 0);
  this.sfxButton.centerize();
  this.sfxButton.onTouchUpInside += OnToggleMuteSFX;
  this.mainLayout.addChild(this.sfxButton);
  
  // Positions only the four fixed elements; the slot buttons are positioned as
  // CreateOptionsButtons makes them.
  this.SetUIPositions();
  
  this.CreateOptionsButtons();
}

/// <summary>
/// Removes all three slot buttons; callers run this before creating a new set, otherwise the old
/// ones would stay in the layout next to the new.
/// </summary>
private void DestroyButtons()
{
  this.mainLayout.removeChild(this.button1, true);
  this.mainLayout.removeChild(this.button2, true);
  this.mainLayout.removeChild(this.button3, true);
}

private void CreateOptionsButtons()
{
  this.button1 = UIButton.create(this.toolkit, "ResetButton.png", "ResetButtonHighlight.png", 0, 0);
  this.button1.centerize();
  this.mainLayout.addChild(this.button1);
  this.button1.localPosition = this.Button1Position;
  
  this.button2 = UIButton.create(this.toolkit, "AboutButton.png", "AboutButtonHighlight.png", 0, 0);
  this.button2.centerize();
  this.mainLayout.addChild(this.button2);
  this.button2.localPosition = this.Button2Position;
  
  this.button3 = UIButton.create(this.toolkit, "HelpButton.png", "HelpButtonHighlight.png", 0, 0);
  this.button3.centerize();
  this.mainLayout.addChild(this.button3);
  this.button3.localPosition = this.Button3Position;
  
  this.button1.onTouchUpInside += OnReset;
  this.button2.onTouchUpInside += OnCredits;
  this.button3.onTouchUpInside += OnTutorial1;
}

private void CreateResetButtons()
{
  // In reset mode the first slot shows the highlighted reset art and has no handler, so it acts as
  // a label above Yes and No.
  this.button1 = UIButton.create(this.toolkit, "ResetButtonHighlight.png", "ResetButtonHighlight.png", 0, 0);
  this.button1.centerize();
  this.mainLayout.addChild(this.button1);
  this.button1.localPosition = this.Button1Position;
  
  this.button2 = UIButton.create(this.toolkit, "YesButton.png", "YesButtonHighlight.png", 0, 0);
  this.button2.centerize();
  this.mainLayout.addChild(this.button2);
  this.button2.localPosition = this.Button2Position;
  
  this.button3 = UIButton.create(this.toolkit, "NoButton.png", "NoButtonHighlight.png", 0, 0);
  this.button3.centerize();
  this.mainLayout.addChild(this.button3);
  this.button3.localPosition = this.Button3Position;
  
  this.button2.onTouchUpInside += OnConfirmReset;
  this.button3.onTouchUpInside += OnCancelReset;
}
	
private void OnDestroy()
{
  this.mainLayout.removeChildren(true);
  this.mainLayout = null;
}
	
private void SetUIPositions()
{
  this.background.localPosition = this.BackgroundPosition;
  this.returnButton.localPosition = this.ReturnButtonPosition;
  this.musicButton.localPosition = this.MusicButtonPosition;
  this.sfxButton.localPosition = this.SfxButtonPosition;
}

private string[] GetMusicButtonName()
{
  // Art follows the current flag: unmuted gives the normal pair and muted gives the mute pair;
  // index 0 is the normal image and index 1 the highlight, as passed to UIButton.create.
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

private void OnBack(UIButton sender)
{
  this.screenManager.PopScreen();
}
	
private void OnToggleMute(UIButton sender)
{
  // The flag flips before the rebuild so GetMusicButtonName picks the art for the new state; for
  // example, unmuted becomes muted and MusicMuteButton.png is shown.
  AudioManager.Instance.Mute = !AudioManager.Instance.Mute;
	
  this.mainLayout.removeChild(this.musicButton, true);
  
  string[] names = this.GetMusicButtonName();
  this.musicButton = UIButton.create(this.toolkit, names[0], names[1], 0, 0);
  this.musicButton.centerize();
  // The fresh button has no handler or position of its own, so both are reapplied here.
  this.musicButton.onTouchUpInside += OnToggleMute;
  this.mainLayout.addChild(this.musicButton);
  
  this.musicButton.localPosition = this.MusicButtonPosition;
}

private void OnToggleMuteSFX(UIButton sender)
{
  AudioManager.Instance.MuteSFX = !AudioManager.Instance.MuteSFX;
	
  this.mainLayout.removeChild(this.sfxButton, true);
  
  string[] names = this.GetSFXButtonName();
  this.sfxButton = UIButton.create(this.toolkit, names[0], names[1], 0, 0);
  this.sfxButton.centerize();
  // Same rebuild as the music toggle: the handler and position go onto the new button.
  this.sfxButton.onTouchUpInside += OnToggleMuteSFX;
  this.mainLayout.addChild(this.sfxButton);
  
  this.sfxButton.localPosition = this.SfxButtonPosition;
}

private void OnCredits(UIButton sender)
{
  this.screenManager.SwapScreen(ScreenIDs.Credits);
}

private void OnReset(UIButton sender)
{
  this.DestroyButtons();
  // Swaps the three slots to the confirmation set; both Yes and No lead back to
  // CreateOptionsButtons.
  this.CreateResetButtons();
}

private void OnConfirmReset(UIButton sender)
{  
  // Game Center achievements are cleared only in debug builds, while saved data is cleared in
  // every build.
  if(Debug.isDebugBuild)
  { // hacks for testing
    GameCenterBinding.resetAchievements();
  }
  GlobalsManager.Instance.ResetSavedData();
  this.DestroyButtons();
  this.CreateOptionsButtons();
}

private void OnCancelReset(UIButton sender)
{
  this.DestroyButtons();
  this.CreateOptionsButtons();
}

private void OnTutorial1(UIButton sender)
{
  // The slots stay empty while a tutorial page is shown; OnDoneTutorial recreates them.
  this.DestroyButtons();
  this.tutorial = UIButton.create(this.toolkit, "Tut_01.png", "Tut_01.png", 0, 0, 0);
  this.tutorial.centerize();
  this.mainLayout.addChild(this.tutorial);
  this.tutorial.localPosition = this.TutorialButtonPosition;
  // Each page's tap advances to the next page: Tut_01 to Tut_02 to Tut_03, then OnDoneTutorial.
  this.tutorial.onTouchUpInside += OnTutorial2;
}

private void OnTutorial2(UIButton sender)
{
  // The previous page is removed before the next one is created, so only one page is ever in the
  // layout.
  this.mainLayout.removeChild(this.tutorial, true);
  this.tutorial = UIButton.create(this.toolkit, "Tut_02.png", "Tut_02.png", 0, 0, 0);
  this.tutorial.centerize();
  this.mainLayout.addChild(this.tutorial);
  this.tutorial.localPosition = this.TutorialButtonPosition;
  this.tutorial.onTouchUpInside += OnTutorial3;
}

private void OnTutorial3(UIButton sender)
{
  this.mainLayout.removeChild(this.tutorial, true);
  this.tutorial = UIButton.create(this.toolkit, "Tut_03.png", "Tut_03.png", 0, 0, 0);
  this.tutorial.centerize();
  this.mainLayout.addChild(this.tutorial);
  this.tutorial.localPosition = this.TutorialButtonPosition;
  this.tutorial.onTouchUpInside += OnDoneTutorial;
}

private void OnDoneTutorial(UIButton sender)
{
  this.mainLayout.removeChild(this.tutorial, true);
  // The slots were already destroyed when the tutorial began, so they are rebuilt here without
  // calling DestroyButtons.
  this.CreateOptionsButtons();
}

}
