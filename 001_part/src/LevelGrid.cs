using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level-select screen for one tier at a time. Swiping past SwipeCommitDistance moves to the
/// neighbouring tier, a shorter swipe springs back to the same tier.
/// </summary>
public class LevelGrid : MonoBehaviour, IScreen
{
	#region Member variables
	public Vector3 ReturnButtonPosition = Vector3.zero;
	public Vector3 LevelButtonPosition = new Vector3(120.0f, -400.0f, 0.0f);
	public Vector3 LevelButtonOffset = new Vector3(130.0f, 0.0f, 0.0f);
	public Vector3 LevelLockOffset = Vector3.zero;
	public Vector3 PaginationStartPosition = Vector3.zero;
	public Vector3 PaginationOffset = Vector3.zero;
	public Vector3 StarOffset = Vector3.zero;
	public Vector3 TierBGPosition = Vector3.zero;
	public Vector3 PaginatorBackgroundPosition = Vector3.zero;
	public Vector3 LevelTextOffset = Vector3.zero;

	private ScreenManager screenManager;
	private UIToolkit toolkit;
	private UIAbsoluteLayout mainLayout;
	private UIAbsoluteLayout paginatorLayout;
	private UIButton returnButton;
	private UIButton[] levelButtons;
	private UISprite[] levelStars;
	private UISprite[] levelLocks;
	private UISprite[] paginators;
	private UISprite paginatorBackground;
	private UISprite tierBG;
	private UIText text;
	private UITextInstance[] levelTexts;
	
	/// <summary>
	/// 1-based number of the first level shown. With LevelsPerTier 10 and CurrentTier 3 it is (3 -
	/// 1) * 10 + 1 = 21.
	/// </summary>
	private int FirstLevel = 1;
	private int CurrentTier = 1;

	public float SwipeCommitDistance = 100.0f;
	public Vector3 SwipeLeftPosition = new Vector3(-1024.0f, 0.0f, 0.0f);
	public Vector3 SwipeRightPosition = new Vector3(1024.0f, 0.0f, 0.0f);

	/// <summary>
	/// Horizontal drag offset applied to the level layout. It is zero when the grid rests in place.
	/// </summary>
	private Vector3 ScreenOffset = Vector2.zero;
	private float ScreenOffsetVelocity = 0.0f;
	private bool IsReturning = false;

	public float LevelFontScale = 1.0f;

	/// <summary>
	/// Rate at which the screen snaps back to its zero-ed position
	/// </summary>
	public float ScreenScrollRate = 0.1f;

	/// <summary>
	/// Threshold for deactivating scrolling
	/// </summary>
	public float ScreenScrollThreshold = 0.01f;

	public float ScreenScrollMaxVelocity = 1.0f;

	private static UIButton.UIButtonTouchUpInside cb;

	#endregion
	#region Member functions

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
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
		// Disable the planetoids
		{
			object ov = FindObjectOfType(typeof(PlanetoidController));
			PlanetoidController p = ov as PlanetoidController;
			
			p.Hide();
		}
		
		CurrentTier = GlobalsManager.Instance.CurrentTier;
		// Tiers are 1-based. With LevelsPerTier 10, tier 1 starts at level 1 and tier 2 at level
		// 11.
		FirstLevel = (CurrentTier - 1) * GlobalsManager.Instance.LevelsPerTier + 1;
		
		mainLayout = new UIAbsoluteLayout();
		paginatorLayout = new UIAbsoluteLayout();
		text = screenManager.FETextHeaderLargeBlack;
		
		// These arrays are sized once for a single tier and refilled on every tier switch, so
		// LevelsPerTier must not change while this screen exists.
		levelButtons = new UIButton[GlobalsManager.Instance.LevelsPerTier];
		levelStars = new UISprite[GlobalsManager.Instance.LevelsPerTier];
		levelLocks = new UISprite[GlobalsManager.Instance.LevelsPerTier];
		levelTexts = new UITextInstance[GlobalsManager.Instance.LevelsPerTier];
		paginators = new UISprite[GlobalsManager.Instance.NumberOfTiers];
		
		paginatorBackground = UISprite.create(toolkit, "GameModesPositionBacking.png", 0, 0, -1);
		paginatorBackground.centerize();
		paginatorLayout.addChild(paginatorBackground);
		paginatorBackground.localPosition = PaginatorBackgroundPosition;
		
		// Make all the UI elements

		for(int i = 0; i < GlobalsManager.Instance.NumberOfTiers; i++)
		{
			// Paginator index is 0-based while CurrentTier is 1-based.
			if(CurrentTier - 1 == i)
			{
				paginators[i] = UISprite.create(toolkit, "GameModesPositionHighlight.png", 0, 0, -2);
			}
			else
			{
				paginators[i] = UISprite.create(toolkit, "GameModesPosition.png", 0, 0, -2);
			}
			
			paginators[i].centerize();
			paginatorLayout.addChild(paginators[i]);
		}
		
		// Need to subscribe to these inner events because we need to differentiate
		// a tap and a scroll list.
		InputBehaviour.Instance.Swipe.SwipeStarted += new OnSwipeStartEventHandler(DoSwipeStarted);
		// A swipe turns off UIToolkit taps so a drag that ends over a level button does not open
		// it. Whatever finishes the swipe must turn taps back on.
		InputBehaviour.Instance.Swipe.SwipeUpdate += new OnSwipeUpdateEventHandler(DoSwipeUpdate);
		InputBehaviour.Instance.Swipe.SwipeEnded += new OnSwipeEndedEventHandler(DoSwipeEnd);
		
		returnButton = UIButton.create(toolkit, "BackButton.png", "BackButtonHighlight.png", 0, 0, -2);
		returnButton.centerize();
		paginatorLayout.addChild(returnButton);
		
		returnButton.onTouchUpInside += new UIButton.UIButtonTouchUpInside(Return);
		
		LoadMainAssets();
		
		// Apply them on the screen
		SetUIPositions();
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		InputBehaviour.Instance.Swipe.SwipeStarted -= DoSwipeStarted;
		InputBehaviour.Instance.Swipe.SwipeUpdate -= DoSwipeUpdate;
		InputBehaviour.Instance.Swipe.SwipeEnded -= DoSwipeEnd;
		// Taps may have been switched off by a swipe still in progress when the screen is
		// destroyed, so they are turned back on here.
		InputBehaviour.Instance.UIToolkitTap.Enabled = true;
		
		// The paginator layout holds the back button and paginators and is cleared separately from
		// the level layout.
		paginatorLayout.removeChildren(true);
		
		UnloadMainAssets();
		
		// Enable the planetoids
		{
			object ov = FindObjectOfType(typeof(PlanetoidController));
			PlanetoidController p = ov as PlanetoidController;
			
			p.Show();
		}
	}
	
	/// <summary>
	/// Unloads main assets.
	/// </summary>
	private void UnloadMainAssets()
	{
		// Level texts belong to the shared UIText and are not children of this layout, so they are
		// cleared on their own.
		text.removeAllText();
		mainLayout.removeChildren(true);
		mainLayout = null;
	}
	
	/// <summary>
	/// Loads the main assets.
	/// </summary>
	private void LoadMainAssets()
	{
		mainLayout = new UIAbsoluteLayout();
		int maxLevel = GlobalsManager.Instance.NextLevel;
		
		tierBG = UISprite.create(toolkit, string.Format("{0:00}.png", CurrentTier), 0, 0, -1);
		tierBG.centerize();
		mainLayout.addChild(tierBG);
		
		for(int i = 0; i < GlobalsManager.Instance.LevelsPerTier; i++)
		{
			levelButtons[i] = UIButton.create(toolkit, "GridBox.png", "GridBoxHighlight.png", 0, 0, -2);
			levelButtons[i].centerize();
			mainLayout.addChild(levelButtons[i]);
			
			levelStars[i] = UISprite.create(toolkit, this.GetStarForLevel(FirstLevel + i), 0, 0, -3);
			levelStars[i].centerize();
			mainLayout.addChild(levelStars[i]);
			
			// Only tiers above 3 lock levels. A level past the player's NextLevel only plays the
			// locked sound.
			if((CurrentTier > 3) && (maxLevel < (FirstLevel + i)))
			{
				levelLocks[i] = UISprite.create(toolkit, "LockedTrue.png", 0, 0, -3);
				levelLocks[i].centerize();
				mainLayout.addChild(levelLocks[i]);
				
				levelButtons[i].onTouchUpInside += delegate(UIButton s)
				{
					AudioManager.Instance.PlaySfx(Sfx.ButtonLocked);
				};
			}
			else
			{
				levelLocks[i] = null;
				// The level number is copied into a local so each delegate keeps its own value
				// instead of reading the loop variable.
				int level = FirstLevel + i;
				
				levelButtons[i].onTouchUpInside += delegate(UIButton s)
				{
					// The shared header text holds the level numbers, so it is cleared before
					// leaving the screen.
					text.removeAllText();
					Advance(s, level);
				};
			}
			
			levelTexts[i] = text.addTextInstance(string.Format("{0:00}", FirstLevel + i), 0.0f, 0.0f, this.LevelFontScale, -3, Color.white, UITextAlignMode.CENTER, UITextVerticalAlignMode.TOP);
		}
	}
	
	/// <summary>
	/// Switches the tiers.
	/// </summary>
	/// <param name='tier'>
	/// Tier.
	/// </param>
	public void SwitchTier(int tier)
	{
		AudioManager.Instance.PlaySfx(Sfx.LevelGridForward);
		
		// Change paginator back
		paginatorLayout.removeChild(paginators[CurrentTier - 1], true);
		paginators[CurrentTier - 1] = UISprite.create(toolkit, "GameModesPosition.png", 0, 0, -2);
		paginators[CurrentTier - 1].centerize();
		paginatorLayout.addChild(paginators[CurrentTier - 1]);
		
		// Now we can change this.
		CurrentTier = tier;		
		FirstLevel = (CurrentTier - 1) * GlobalsManager.Instance.LevelsPerTier + 1;
		GlobalsManager.Instance.CurrentTier = CurrentTier;
		
		// Change the next paginator
		paginatorLayout.removeChild(paginators[CurrentTier - 1], true);
		paginators[CurrentTier - 1] = UISprite.create(toolkit, "GameModesPositionHighlight.png", 0, 0, -2);
		paginators[CurrentTier - 1].centerize();
		paginatorLayout.addChild(paginators[CurrentTier - 1]);
		
		for(int i = 0; i < GlobalsManager.Instance.NumberOfTiers; i++)
		{
			paginators[i].localPosition = PaginationStartPosition + PaginationOffset * i;
		}
	}
	
	/// <summary>
	/// Raises the swipe started event.
	/// </summary>
	public void DoSwipeStarted()
	{
		// We can cancel it if we return
		if(IsReturning)
		{
			IsReturning = false;
			// Stopping by name works only because DoPositionScreen was started by name.
			StopCoroutine("DoPositionScreen");
		}
		
		InputBehaviour.Instance.UIToolkitTap.Enabled = false;
		ScreenOffset = Vector3.zero;
		UpdatePositions(ScreenOffset);
	}
	
	/// <summary>
	/// Dos the swipe update.
	/// </summary>
	public void DoSwipeUpdate(Vector2 swipeDelta)
	{
		// Per-event change in drag offset. It seeds the scroll velocity when a tier switch is
		// committed.
		ScreenOffsetVelocity = swipeDelta.x - ScreenOffset.x;
		ScreenOffset = new Vector3(swipeDelta.x, 0.0f, 0.0f);
		UpdatePositions(ScreenOffset);
	}
	
	/// <summary>
	/// Dos the swipe end.
	/// </summary>
	public void DoSwipeEnd()
	{
		// Here we need to determine where we will go now
		
		// Checking left swipe (previous tier)
		if((CurrentTier > 1) && (ScreenOffset.x > SwipeCommitDistance))
		{
			// Disable scrolling
			InputBehaviour.Instance.Swipe.Enabled = false;
			SwitchTier(CurrentTier - 1);
			StartCoroutine(DoScrollScreen(ScreenOffsetVelocity, SwipeRightPosition));
		}
		
		// Checking right swipe (forward to next tier)
		else if((CurrentTier < GlobalsManager.Instance.NumberOfTiers) && (ScreenOffset.x < -SwipeCommitDistance))
		{
			InputBehaviour.Instance.Swipe.Enabled = false;
			SwitchTier(CurrentTier + 1);
			StartCoroutine(DoScrollScreen(ScreenOffsetVelocity, SwipeLeftPosition));
		}
		
		// Just let it settle back
		else if(!IsReturning)
		{
			IsReturning = true;
			StartCoroutine("DoPositionScreen");
		}
	}
	#endregion
	#region Helper functions

	/// <summary>
	/// Updates the UI positions.
	/// </summary>
	/// <param name='basePos'>
	/// Base position.
	/// </param>
	private void UpdatePositions(Vector3 basePos)
	{
		// Move the main layout
		mainLayout.localPosition = basePos;
		
		for(int i = 0; i < GlobalsManager.Instance.LevelsPerTier; i++)
		{
			Vector3 start = LevelButtonPosition + LevelButtonOffset * i;
			
			// Level texts need that special offset
			levelTexts[i].localPosition = start + LevelTextOffset + basePos;
		}
	}
	
	/// <summary>
	/// Does as the position screen.
	/// </summary>
	private IEnumerator DoPositionScreen()
	{
		Vector3 currentVelocity = Vector3.zero;
		
		// SmoothDamp only approaches zero, so the loop stops within ScreenScrollThreshold and
		// draws that small remaining offset at the end.
		while(ScreenOffset.magnitude > ScreenScrollThreshold)
		{
			ScreenOffset = Vector3.SmoothDamp(ScreenOffset, Vector3.zero, ref currentVelocity, ScreenScrollRate);
			
			UpdatePositions(ScreenOffset);
			
			yield return null;
		}
		
		UpdatePositions(ScreenOffset);
		
		InputBehaviour.Instance.UIToolkitTap.Enabled = true;
		IsReturning = false;
	}
	
	/// <summary>
	/// Does as the scroll screen.
	/// </summary>
	/// <returns>
	/// The as scroll screen.
	/// </returns>
	/// <param name='vel'>
	/// Vel.
	/// </param>
	/// <param name='target'>
	/// Target.
	/// </param>
	private IEnumerator DoScrollScreen(float vel, Vector3 target)
	{
		Vector3 currentVelocity = new Vector3(vel, 0.0f, 0.0f);
		
		while(Mathf.Abs(ScreenOffset.x - target.x) > ScreenScrollThreshold)
		{
			ScreenOffset = Vector3.SmoothDamp(ScreenOffset, target, ref currentVelocity, ScreenScrollRate);
			
			UpdatePositions(ScreenOffset);
			
			yield return null;
		}
		
		UnloadMainAssets();
		LoadMainAssets();
		SetUIPositions();
		
		// The new grid starts mirrored on the far side, for example at +1024 after leaving toward
		// -1024, and eases back to zero.
		ScreenOffset = new Vector3(-ScreenOffset.x, ScreenOffset.y, ScreenOffset.z);
		currentVelocity = Vector3.zero;
		
		while(ScreenOffset.magnitude > ScreenScrollThreshold)
		{
			ScreenOffset = Vector3.SmoothDamp(ScreenOffset, Vector3.zero, ref currentVelocity, ScreenScrollRate);
			
			UpdatePositions(ScreenOffset);
			
			yield return null;
		}
		
		UpdatePositions(ScreenOffset);
		
		// Swipes and taps were both switched off when the scroll began and are re-enabled only
		// here.
		InputBehaviour.Instance.Swipe.Enabled = true;
		InputBehaviour.Instance.UIToolkitTap.Enabled = true;
	}
	
	/// <summary>
	/// Gets the star for level.
	/// </summary>
	/// <returns>
	/// The star for level.
	/// </returns>
	/// <param name='level'>
	/// Level.
	/// </param>
	private string GetStarForLevel(int level)
	{
		if(GlobalsManager.Instance.GetLevelHasStar(level))
		{
			return "Star.png";
		}
		
		return "StarBacking.png";
	}
	
	/// <summary>
	/// Sets the UI positions.
	/// </summary>
	private void SetUIPositions()
	{
		returnButton.localPosition = ReturnButtonPosition;
		
		for(int i = 0; i < GlobalsManager.Instance.LevelsPerTier; i++)
		{
			Vector3 start = LevelButtonPosition + LevelButtonOffset * i;
			
			levelButtons[i].localPosition = start;
			levelStars[i].localPosition = start + StarOffset;
			levelTexts[i].localPosition = start + LevelTextOffset;
			
			if(levelLocks[i] != null)
			{
				levelLocks[i].localPosition = start + LevelLockOffset;
			}
		}
		
		for(int i = 0; i < GlobalsManager.Instance.NumberOfTiers; i++)
		{
			paginators[i].localPosition = PaginationStartPosition + PaginationOffset * i;
		}
		
		tierBG.localPosition = TierBGPosition;
	}
	
	/// <summary>
	/// Advance the specified button.
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	private void Advance(UIButton sender, int level)
	{
		AudioManager.Instance.PlaySfx(Sfx.LevelSelect);
		GlobalsManager.Instance.OverrideLoadLevel = 0;
		GlobalsManager.Instance.LoadLevel = level;
		// The Loading screen reads CurrentTier to choose the scene to load.
		GlobalsManager.Instance.CurrentTier = CurrentTier;
		
		screenManager.PushScreen(ScreenIDs.Loading);
		
		Debug.Log("Loading into level " + level.ToString());
	}
	
	/// <summary>
	/// Return the specified sender.
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	private void Return(UIButton sender)
	{
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
		text.removeAllText();
		screenManager.PopScreen();
	}
	#endregion
}
