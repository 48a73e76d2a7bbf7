/*
 * Builds the shared bitmap-font UIText objects and manages a stack of screen IDs, with exactly one
 * live screen instance at a time. Awake creates the stack before Start runs. Start builds the
 * fonts and pushes the opening screen. Push, Pop and Swap all create screens through LoadScreen,
 * which instantiates a prefab from ScreenPrefabs and registers it with UIManager. Each of them
 * then removes the previous instance from UIManager and records the new one in currentScreen.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenManager : MonoBehaviour
{
	#region Nested Types
	
	[System.Serializable]
	public class ScreenRecord
	{		
		public ScreenIDs ScreenID;
		
		public GameObject Prefab;
	}

	#endregion
	
	#region Public Fields
	
	public UI UIManager;
	
	public ScreenIDs FirstScreenID;
	
	/// <summary>
	/// Searched in order; the first record with a matching ID wins, so later duplicates are never
	/// used.
	/// </summary>
	public ScreenRecord[] ScreenPrefabs;
	
	#endregion
	
	#region Private Fields
	
	#endregion

	/// <summary>
	/// Screen IDs from bottom to top. The last entry is the screen whose instance is held in
	/// currentScreen; entries below it have no live instance.
	/// </summary>
	List<ScreenIDs> screenStack;
	
	// The currenly instanced screen.
	GameObject currentScreen;
	
	
	public UIToolkit HUD;
	public UIToolkit levelComplete;
	public UIToolkit freeLevelComplete;
	public UIToolkit pause;
	public UIToolkit prizes;

	public UIToolkit GameFontToolkit;
	public UIText GameplayHeader { get; private set; }
	public UIText GameplayScore { get; private set; }
	public UIText GameplayText { get; private set; }

	public UIToolkit FEFontToolkit;
	public UIText FETextHeader { get; private set; }
	public UIText FETextHeaderLarge { get; private set; }
	public UIText FETextHeaderBlack { get; private set; }
	public UIText FETextHeaderLargeBlack { get; private set; }
	public UIText FEText { get; private set; }
	public UIText FETextNumbers { get; private set; }
	public UIText FETextLarge { get; private set; }
	public UIText FETextLargeNumbers { get; private set; }
	
	public GameObject[] PrizeTiers;

	/// <summary>
	/// Copied into each UIText's forceLowAscii in Start, so changing it after Start does not affect
	/// fonts that are already built.
	/// </summary>
	public bool ForceLowAscii = true;

	#region Private Methods

	void Start()
	{
		//Constructs all fonts for use in-game.
		if (GameFontToolkit != null)
		{
			// These gameplay fonts stay null when GameFontToolkit is not assigned.
			GameplayHeader = new UIText(GameFontToolkit, "GameplayHeader", "GameplayHeader.png");
			GameplayHeader.forceLowAscii = ForceLowAscii;
			GameplayText = new UIText(GameFontToolkit, "GameplayText", "GameplayText.png");
			GameplayText.forceLowAscii = ForceLowAscii;
			GameplayScore = new UIText(GameFontToolkit, "GameplayScore", "GameplayScore.png");
			GameplayScore.forceLowAscii = ForceLowAscii;
		}
		
		if (FEFontToolkit != null)
		{
			FETextHeader = new UIText(FEFontToolkit, "FEHeader", "FEHeader.png");
			FETextHeader.forceLowAscii = ForceLowAscii;
			FETextHeaderLarge = new UIText(FEFontToolkit, "FEHeaderLarge", "FEHeaderLarge.png");
			FETextHeaderLarge.forceLowAscii = ForceLowAscii;
			FETextHeaderBlack = new UIText(FEFontToolkit, "FEHeaderBlack", "FEHeaderBlack.png");
			FETextHeaderBlack.forceLowAscii = ForceLowAscii;
			FETextHeaderLargeBlack = new UIText(FEFontToolkit, "FEHeaderLargeBlack", "FEHeaderLargeBlack.png");
			FETextHeaderLargeBlack.forceLowAscii = ForceLowAscii;
			FEText = new UIText(FEFontToolkit, "FEText", "FEText.png");
			FEText.forceLowAscii = ForceLowAscii;
			FETextNumbers = new UIText(FEFontToolkit, "FETextNumbers", "FETextNumbers.png");
			FETextNumbers.forceLowAscii = ForceLowAscii;
			FETextLarge = new UIText(FEFontToolkit, "FETextLarge", "FETextLarge.png");
			FETextLarge.forceLowAscii = ForceLowAscii;
			FETextLargeNumbers = new UIText(FEFontToolkit, "FETextLargeNumbers", "FETextLargeNumbers.png");
			FETextLargeNumbers.forceLowAscii = ForceLowAscii;
		}
		
		// None means no screen is opened at startup, and the stack stays empty.
		if(FirstScreenID != ScreenIDs.None)
		{
			if( GlobalsManager.Instance.JumpToLoading)
			{
				PushScreen(ScreenIDs.Loading);
			}else if(GlobalsManager.Instance.JumpToCredits)
			{
				// FirstScreenID is recorded beneath Credits without being instantiated, so a later
				// PopScreen from Credits loads the first screen.
				screenStack.Add(FirstScreenID);
				PushScreen(ScreenIDs.Credits);
			}
			else
			{
				PushScreen(FirstScreenID);
			}
		}
	}
	
	void Awake()
	{
		useGUILayout = false;
		// Created in Awake so the list exists before Start or any other component pushes a screen.
		screenStack = new List<ScreenIDs>();
	}
	
	GameObject GetPrefabByID(ScreenIDs screenID)
	{
		foreach(ScreenRecord i in ScreenPrefabs)
		{
			if(i.ScreenID == screenID)
			{
				return i.Prefab;
			}
		}
		return null;
	}
	
	public GameObject LoadScreen(ScreenIDs screenID)
	{
		GameObject prefab = GetPrefabByID(screenID);
		// Expects a ScreenPrefabs record for screenID. The instance is parented under UIManager
		// and registered as one of its toolkits.
		GameObject instance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		instance.transform.parent = UIManager.transform;
		UIManager.AddToolkit(instance);
		return instance;					
	}
	
	public GameObject PushScreen(ScreenIDs screenID)
	{
		// The new screen is loaded before the old one is removed, so both exist briefly.
		// currentScreen is null only on the first push.
		GameObject instance = LoadScreen(screenID);
		screenStack.Add(screenID);
		
		if(currentScreen != null)
		{
			UIManager.RemoveToolkit(currentScreen,true);						
		}
		
		currentScreen = instance;
		return currentScreen;		
	}
	
	public GameObject PopScreen()
	{
		// Needs at least two entries, because the entry beneath the top is read before the top is
		// removed. For example, the stack [Menu, Options] reads Menu, leaves [Menu], and builds a
		// fresh Menu instance from its prefab.
		ScreenIDs screenID = screenStack[screenStack.Count - 2];
		screenStack.RemoveAt(screenStack.Count - 1);
		
		UIManager.RemoveToolkit(currentScreen,true);
		
		Debug.Log( "Popping screen " + screenID.ToString("G") );
		currentScreen = LoadScreen(screenID);

		return currentScreen;	
	}
	
	public GameObject SwapScreen(ScreenIDs screenID)
	{
		// Replaces the top entry, so the stack depth is unchanged; the stack must not be empty.
		screenStack.RemoveAt(screenStack.Count - 1);
		
		UIManager.RemoveToolkit(currentScreen,true);						
		
		GameObject instance = LoadScreen(screenID);
		screenStack.Add(screenID);		
		
		currentScreen = instance;
		return currentScreen;
	}
	#endregion
	
}
