/*
 * Builds and runs the end-of-level results screen when a game-over message arrives, then handles
 * the buttons that leave it. OnGameOverEvent creates every sprite, button and text instance at the
 * origin, records scores and progress, wires the button handlers and finally calls SetUIPositions
 * to move everything to the positions set on the component. Text is created through the four
 * Add*TextInstance helpers, which record each instance's index per font so RemoveAllTextInstances
 * can delete it later. A continue or retry tap goes through LoadLevel, which shows a loading
 * animation and starts DoLoadLevel; after a one second wait it broadcasts the level-load event and
 * then tears the screen down with UnloadScreen. Other exits set flags on GlobalsManager and load
 * the menu scene by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Levels;

public class LevelComplete : MonoBehaviour
{
   //The screen manager atlas contains font
   public ScreenManager atlasManager;
   /// <summary>
   /// Copied from the event in OnGameOverEvent; SetUIPositions uses it to decide which set of
   /// elements exists and which Win or Lose positions apply.
   /// </summary>
   private bool gameWon;
   /// <summary>
   /// Placement fields are applied by SetUIPositions after all elements have been created at the
   /// origin; fields with Win or Lose in the name are used only for that outcome.
   /// </summary>
   public Vector3 BackgroundPosition = Vector3.zero;
   public Vector3 StarOutlinePosition = Vector3.zero; 
   public Vector3 StarPosition = Vector3.zero; 
   public Vector3 ContinueButtonPosition = Vector3.zero; 
   public Vector3 MainMenuButtonPosition = Vector3.zero; 
   public Vector3 RetryButtonPosition = Vector3.zero; 
   public Vector3 PrizeTitlePosition = Vector3.zero; 
   public Vector3 PrizeDescriptionPosition = Vector3.zero; 
   public Vector3 PrizeBadgePosition = Vector3.zero; 
   public Vector3 LoadingPosition = Vector3.zero;
   
   /// <summary>
   /// Targets for the three explosion sprites, applied by DoStarAnimation only after the star has
   /// finished blinking.
   /// </summary>
   public Vector3 ExplodePosition1 = Vector3.zero;
   public Vector3 ExplodePosition2 = Vector3.zero;
   public Vector3 ExplodePosition3 = Vector3.zero;
   
   public Vector3 LevelTitleWinPosition = Vector3.zero;
   public Vector3 LevelTierWinPosition = Vector3.zero;
   
   public Vector3 LevelTitleLosePosition = Vector3.zero;
   public Vector3 LevelTierLosePosition = Vector3.zero;
   
   public Vector3 MaxComboTextPosition = Vector3.zero; 
   public Vector3 MaxComboValuePosition = Vector3.zero; 
   public Vector3 PerfectGameTextPosition = Vector3.zero; 
   public Vector3 PerfectGameValuePosition = Vector3.zero; 
   public Vector3 TimeBonusTextPosition = Vector3.zero;
   public Vector3 TimeBonusValuePosition = Vector3.zero; 
   public Vector3 TotalTextWinPosition = Vector3.zero; 
   public Vector3 TotalValueWinPosition = Vector3.zero;
   
   public Vector3 TotalTextLosePosition = Vector3.zero;     
   public Vector3 TotalValueLosePosition = Vector3.zero; 
   
   public Vector3 StarTextPosition = Vector3.zero; 
   public Vector3 StarValuePosition = Vector3.zero;  
   
   public Color TextColor = Color.white;
   public Color ValueColor = Color.yellow;
   
   public float TextScale = 1.0f;
   public float LargeTextScale = 1.0f;
   
   /// <summary>
   /// Parent of every sprite and button on this screen, so one removeChildren call in
   /// RemoveAllUISpriteInstance clears them all; the loading sprite is not added to it.
   /// </summary>
   private UIAbsoluteLayout mainLayout;
   private UIToolkit toolkit;
	
	private UISprite background;
   
	private UISprite starOutline;
	/// <summary>
	/// Stays null unless the score beat par, and is reset to null on teardown, so code touching it
	/// checks for null first.
	/// </summary>
	private UISprite star;
   
	private UIButton continueButton;
	private UIButton mainMenuButton;
   private UIButton retryButton;
   
   private UISprite prizeTitle;
   private UISprite prizeDescription;
   private UISprite prizeBadge;
   
   private UISprite explodeSprite;
   private UISprite explodeSprite2;
   private UISprite explodeSprite3;
   
   private UISpriteAnimation explodeAnim;
   private UISpriteAnimation explodeAnim2;
   private UISpriteAnimation explodeAnim3;
   
	private UISprite loading;	
	private UIText text;
   private UIText largeText;
   
   private UIText numberText;
   private UIText largeNumberText;
      
   private UITextInstance levelTitleText;
   private UITextInstance levelTierText;
   
   private UITextInstance maxComboText;
   private UITextInstance maxComboValue; 
   private UITextInstance perfectGameText; 
   private UITextInstance perfectGameValue;
   
   private UITextInstance timeBonusText; 
   private UITextInstance timeBonusValue; 
   private UITextInstance totalText; 
   private UITextInstance totalValue; 
   private UITextInstance starText; 
   private UITextInstance starValue; 
   
   /// <summary>
   /// One list per font, holding the text indices created on that font; each index must be deleted
   /// through the same UIText that created it.
   /// </summary>
   private List<int> textIndicies;
   private List<int> largeTextIndicies;
   private List<int> numberTextIndicies;
   private List<int> largeNumberTextIndicies;
   
   //Anims
   private float[] blinkTimes = new float[]{0.05f, 0.025f, 0.025f, 0.025f, 0.025f, 0.01f, 0.01f, 0.075f, 0.015f};

   /// <summary>
   /// Scale applied to each explosion sprite, and the time between its animation frames.
   /// </summary>
   public Vector3 StarExplodeScale = new Vector3(5.0f, 5.0f, 1.0f);
   public float StarExplodeFrameTime = 1.0f / 30.0f;
   
   public float StarFlashTime = 0.5f;
   public int StarFlashCount = 3;
   public float StarFlashDelay = 1.0f;   
	
	// Use this for initialization
	void Awake () 
	{
		// Setup the message registry so that we can recieve messages for this object
		GameUtility.SubscribeToMessages(gameObject);
	}	
	
    // Use this for initialization
	void Start () 
    {		    	
	    // Fetched again in OnGameOverEvent, so the handler does not depend on Start having run
	    // first.
	    toolkit = gameObject.GetComponent(typeof(UIToolkit)) as UIToolkit;
	}
	
	// Use this for freeing managed source before Unity destroys it
	protected void OnDestroy() 
	{
		// Pairs with the subscription made in Awake, so the registry is not left holding a
		// destroyed object.
		GameUtility.UnsubscribeFromMessages(gameObject);
	}
   
   /// <summary>
   /// Must run after OnGameOverEvent has created the elements for the same gameWon value: the win
   /// branch touches elements made only on a win, the lose branch those made only on a loss.
   /// </summary>
   private void SetUIPositions()
   {
      background.localPosition = BackgroundPosition;
      
      if(gameWon)
      {
         levelTitleText.localPosition = LevelTitleWinPosition;
         levelTierText.localPosition = LevelTierWinPosition;
         
         starOutline.localPosition = StarOutlinePosition;
         // The star exists only when the score was above par.
         if(star != null)
         {
            star.localPosition = StarPosition;
         }
         continueButton.localPosition = ContinueButtonPosition;
         prizeTitle.localPosition = PrizeTitlePosition;
         prizeDescription.localPosition = PrizeDescriptionPosition;
         prizeBadge.localPosition = PrizeBadgePosition;
         
         maxComboText.localPosition = MaxComboTextPosition;
         maxComboValue.localPosition = MaxComboValuePosition;
         perfectGameText.localPosition = PerfectGameTextPosition;
         perfectGameValue.localPosition = PerfectGameValuePosition;
         timeBonusText.localPosition = TimeBonusTextPosition;
         timeBonusValue.localPosition = TimeBonusValuePosition;
         totalText.localPosition = TotalTextWinPosition;
         totalValue.localPosition = TotalValueWinPosition;
         
         starText.localPosition = StarTextPosition;
         starValue.localPosition = StarValuePosition;
      }
      else
      {      
         levelTitleText.localPosition = LevelTitleLosePosition;
         levelTierText.localPosition = LevelTierLosePosition;
         totalText.localPosition = TotalTextLosePosition;
         totalValue.localPosition = TotalValueLosePosition;
         
         mainMenuButton.localPosition = MainMenuButtonPosition;
         retryButton.localPosition = RetryButtonPosition;
      }
   }
   
   /// <summary>
   /// Removes layout sprites, every text instance and the loading sprite; the loading sprite needs
   /// its own removal because it was never added to mainLayout.
   /// </summary>
   private void UnloadScreen()
   {
      RemoveAllUISpriteInstance();
      RemoveAllTextInstances();
      
      if(loading != null)
      {
         toolkit.removeElement(loading);
         // Clearing the field also re-enables LoadLevel, which refuses to start while loading is
         // set.
         loading = null;
      }
   }
   
   /// <summary>
   /// The one second wait keeps the loading animation on screen before the load event goes out.
   /// </summary>
   private IEnumerator DoLoadLevel (int nextLevel)
   {
      yield return new WaitForSeconds (1.0f);
            
      GameUtility.BroadcastMessage(OnLoadLevelEventHandler.EventName,
                                 new OnLoadLevelEventHandler(gameObject, nextLevel));
                                 
      // Runs after the broadcast; its StopAllCoroutines also stops this coroutine, which is
      // harmless because this is its last step.
      UnloadScreen();
   }
   
   private void LoadLevel (UIButton sender, int nextLevel)
   {        
      // A second tap while the level is loading is ignored.
      if(loading != null)
      {
         return;
      }
      // Created straight on the toolkit rather than in mainLayout, so teardown removes it
      // separately.
      loading = UISprite.create(toolkit, "loading_1.png", 0, 0, 1);
      loading.localPosition = LoadingPosition;

      // Frame names run loading_1.png to loading_8.png; i + 1 shifts the zero-based loop index.
      string[] loadingFrames = new string[8];
      for (int i = 0; i < 8; i++) 
      {
         loadingFrames[i] = string.Format("loading_{0}.png", i+1);
      }
      
      UISpriteAnimation m_anim = loading.addSpriteAnimation("Default", 1.0f, loadingFrames);
      loading.playSpriteAnimation(m_anim, 100);
      
      StartCoroutine(DoLoadLevel(nextLevel));      
   }     
   
   private void ReturnToMenu (UIButton sender)
   {
      // Loading a scene by name replaces the current scene, so this screen goes away with it
      // without calling UnloadScreen.
      Application.LoadLevel("FE");
   }
   
   /// <summary>
   /// Each font's indices are deleted from that font, and the list is then emptied so a second call
   /// deletes nothing twice.
   /// </summary>
   private void RemoveAllTextInstances()
   {
      foreach(int index in textIndicies)
      {
         text.deleteText(index);
      }
      textIndicies.Clear();
      
      foreach(int index in largeTextIndicies)
      {
         largeText.deleteText(index);
      }
      largeTextIndicies.Clear();
      
      foreach(int index in numberTextIndicies)
      {
         numberText.deleteText(index);
      }
      numberTextIndicies.Clear();
      
      foreach(int index in largeNumberTextIndicies)
      {
         largeNumberText.deleteText(index);
      }
      largeNumberTextIndicies.Clear();
   }
   
   private void RemoveAllUISpriteInstance()
   {
      // Halts the star blink and level-load coroutines on this object and any still running on the
      // shared UI instance, so none of them touches sprites about to be removed.
      StopAllCoroutines (); // make sure any coroutine running in this instance is halted immediately     
      UI.Instance.StopAllCoroutines (); // make sure any coroutine running in this instance is halted immediately     
      
      mainLayout.removeChildren(true);
      // The layout no longer owns the star, and nulling it keeps SetUIPositions from moving a
      // removed sprite.
      star = null;
   }
   
   /// <summary>
   /// Creates text on the header font and records its index for RemoveAllTextInstances; the other
   /// three helpers do the same for the large header, number and large number fonts.
   /// </summary>
   private UITextInstance AddTextInstance(string textString, 
                                          float   xPos,
                                          float   yPos,
                                          float scale,
                                          int depth,
                                          Color colors,
                                          UITextAlignMode alignMode,
                                          UITextVerticalAlignMode verticalAlignMode)
   {
      UITextInstance textInstance = text.addTextInstance(textString, xPos, yPos, scale, depth, colors, alignMode, verticalAlignMode);
      textIndicies.Add(textInstance.textIndex);      
      return textInstance;      
  }
  
   private UITextInstance AddLargeTextInstance(string textString, 
                                          float   xPos,
                                          float   yPos,
                                          float scale,
                                          int depth,
                                          Color colors,
                                          UITextAlignMode alignMode,
                                          UITextVerticalAlignMode verticalAlignMode)
   {
      UITextInstance textInstance = largeText.addTextInstance(textString, xPos, yPos, scale, depth, colors, alignMode, verticalAlignMode);
      largeTextIndicies.Add(textInstance.textIndex);      
      return textInstance;      
  }
  
   private UITextInstance AddNumberTextInstance(string textString, 
                                          float   xPos,
                                          float   yPos,
                                          float scale,
                                          int depth,
                                          Color colors,
                                          UITextAlignMode alignMode,
                                          UITextVerticalAlignMode verticalAlignMode)
   {
      UITextInstance textInstance = numberText.addTextInstance(textString, xPos, yPos, scale, depth, colors, alignMode, verticalAlignMode);
      numberTextIndicies.Add(textInstance.textIndex);      
      return textInstance;      
  }
   private UITextInstance AddLargeNumberTextInstance(string textString, 
                                          float   xPos,
                                          float   yPos,
                                          float scale,
                                          int depth,
                                          Color colors,
                                          UITextAlignMode alignMode,
                                          UITextVerticalAlignMode verticalAlignMode)
   {
      UITextInstance textInstance = largeNumberText.addTextInstance(textString, xPos, yPos, scale, depth, colors, alignMode, verticalAlignMode);
      largeNumberTextIndicies.Add(textInstance.textIndex);      
      return textInstance;      
  }
  
  /// <summary>
  /// Starts visible and flips before each wait, so the first step hides the star; nine flips leave
  /// it hidden, which is why it is shown again after the loop.
  /// </summary>
  private IEnumerator DoStarAnimation()
  {
   
      bool visibility = true;
      foreach(float blinkTime in blinkTimes)
      {
         visibility = ! visibility;
         star.visible = visibility;
         yield return new WaitForSeconds(blinkTime);
      }
      
      star.visible = true;
      
      // The explosions sit at -1000, -1000 from creation until this point, then move into place
      // and play their animation once each.
      explodeSprite.localPosition = ExplodePosition1;
      explodeSprite2.localPosition = ExplodePosition2;
      explodeSprite3.localPosition = ExplodePosition3;
      explodeSprite.playSpriteAnimation(explodeAnim, 1);
      explodeSprite2.playSpriteAnimation(explodeAnim2, 1);
      explodeSprite3.playSpriteAnimation(explodeAnim3, 1);
  }
  
  #region Event Handlers

   // Notification handler for onGameOver
	private void OnGameOverEvent(OnGameOverHandler eventArgs)
	{
		// Overwrites any atlas manager set in the inspector with the first ScreenManager found in
		// the scene.
		toolkit = gameObject.GetComponent(typeof(UIToolkit)) as UIToolkit;      
      atlasManager = FindObjectOfType(typeof(ScreenManager)) as ScreenManager;
      
      text = atlasManager.FETextHeaderBlack;
      textIndicies = new List<int>();
      
      largeText = atlasManager.FETextHeaderLargeBlack;
      largeTextIndicies = new List<int>();
      
      numberText = atlasManager.FETextNumbers;
      numberTextIndicies = new List<int>();
      
      largeNumberText = atlasManager.FETextLargeNumbers;
      largeNumberTextIndicies = new List<int>();
      
   	mainLayout = new UIAbsoluteLayout();
      
      ScoreManager scoreManager = ScoreManager.Instance;
      
      // GetTier() is zero-based and shown one-based: tier 0 gives "Chapter 1".
      string levelTierString = string.Format("Chapter {0}", (eventArgs.Data.GetTier() + 1).ToString());
      
      // Title and chapter are created for both outcomes; only their positions differ.
      levelTierText = AddTextInstance(levelTierString, 0, 0, 1.0f, -2, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
      
      levelTitleText = AddLargeTextInstance(eventArgs.Data.LevelName, 0, 0, 1.2f, -2, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
      
      gameWon = eventArgs.GameWon;
      
		if (eventArgs.GameWon)
		{
         // Hides the banner when the player does not have the full version.
         if(!GlobalsManager.Instance.IsFullVersion)
         {
            MobclixAndroid.hideBanner(false);
         }
         
			background = UISprite.create(toolkit,"BackgroundImageWin.png", 0, 0, 0);
         background.centerize();
         mainLayout.addChild(new UISprite[] { background });
         
         starOutline = UISprite.create(toolkit, "StarBacking.png", 0, 0, 0);
         starOutline.centerize();
         mainLayout.addChild(new UISprite[] { starOutline });
         
   		continueButton = UIButton.create(toolkit, "PlayButton.png", "PlayButtonHighlight.png", 0, 0, 0);
   		continueButton.centerize();
   		mainLayout.addChild(new UISprite[] { continueButton });
         
         

         // The level number is padded to three digits, so level 7 uses Level_007_PrizeTitle.png;
         // the prize sprites come from the prizes atlas, not the toolkit.
         prizeTitle = UISprite.create(atlasManager.prizes,
                                      string.Format("Level_{0:000}_PrizeTitle.png", eventArgs.Data.LevelNumber),
                                      0, 0, -5);
         prizeTitle.centerize();
         mainLayout.addChild(new UISprite[] { prizeTitle });
         
         prizeDescription = UISprite.create(atlasManager.prizes,
                                            string.Format("Level_{0:000}_PrizeDesc.png", eventArgs.Data.LevelNumber),
                                            0, 0, -5);
         prizeDescription.centerize();
         mainLayout.addChild(new UISprite[] { prizeDescription });
         
         prizeBadge = UISprite.create(atlasManager.prizes,
                                      string.Format("Level_{0:000}_Prize_Small.png", eventArgs.Data.LevelNumber),
                                      0, 0, 0);
         prizeBadge.centerize();
         mainLayout.addChild(new UISprite[] { prizeBadge });
         
         maxComboText = AddTextInstance("Max Combo", 0, 0, 1.0f, -2, TextColor, UITextAlignMode.Right, UITextVerticalAlignMode.Bottom);
         
         perfectGameText = AddTextInstance("Perfect Game", 0, 0, 1.0f, -2, TextColor, UITextAlignMode.Right, UITextVerticalAlignMode.Bottom);
         
         timeBonusText = AddTextInstance("Time Bonus", 0, 0, 1.0f, -2, TextColor, UITextAlignMode.Right, UITextVerticalAlignMode.Bottom);
         
         totalText = AddLargeTextInstance("Total", 0, 0, 1.0f, -2, TextColor, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
         
         maxComboValue = AddNumberTextInstance(scoreManager.LargestComboScore.ToString(), 0, 0, 1.0f, -2, ValueColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
         
         perfectGameValue = AddNumberTextInstance(scoreManager.PerfectGameScore.ToString(), 0, 0, 1.0f, -2, ValueColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
         
         timeBonusValue = AddNumberTextInstance(scoreManager.ParTimeScore.ToString(), 0, 0, 1.0f, -2, ValueColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
         
         // The running score is floored for display, so 1234.9 shows as 1234.
         totalValue = AddLargeNumberTextInstance(Mathf.FloorToInt(scoreManager.GameScore).ToString(), 0, 0, 1.0f, -2, ValueColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
         
         // A star needs a score strictly above par; equal to par falls to the else branch.
         if(scoreManager.GameScore > scoreManager.ParScore)
         {
            star = UISprite.create(toolkit, "Star.png", 0, 0, 0);
            star.centerize();
            mainLayout.addChild(new UISprite[] { star });
         
            // Frame names run starsSmallExplode00.png to starsSmallExplode20.png, two-digit
            // zero-padded.
            string[] frames = new string[21];
            for (int i = 0; i < 21; i++) 
            {
               frames[i] = string.Format("starsSmallExplode{0:00}.png", i);
            }
            
            explodeSprite = UISprite.create(toolkit, "starsSmallExplode00.png", 0, 0, 1);
            explodeSprite2 = UISprite.create(toolkit, "starsSmallExplode00.png", 0, 0, 1);
            explodeSprite3 = UISprite.create(toolkit, "starsSmallExplode00.png", 0, 0, 1);

            // Each sprite gets its own animation built from the same frame names, so the three can
            // play independently.
            explodeAnim = explodeSprite.addSpriteAnimation("Explode", StarExplodeFrameTime, frames);
            explodeAnim2 = explodeSprite2.addSpriteAnimation("Explode", StarExplodeFrameTime, frames);
            explodeAnim3 = explodeSprite3.addSpriteAnimation("Explode", StarExplodeFrameTime, frames);
            
            mainLayout.addChild(new UISprite[] { explodeSprite });
            mainLayout.addChild(new UISprite[] { explodeSprite2 });
            mainLayout.addChild(new UISprite[] { explodeSprite3 });

            explodeSprite.centerize();
            explodeSprite.localPosition = new Vector3(-1000.0f, -1000.0f, 0.0f);
            explodeSprite.localScale = StarExplodeScale;

            explodeSprite2.centerize();
            explodeSprite2.localPosition = new Vector3(-1000.0f, -1000.0f, 0.0f);
            explodeSprite2.localScale = StarExplodeScale;

            explodeSprite3.centerize();
            explodeSprite3.localPosition = new Vector3(-1000.0f, -1000.0f, 0.0f);
            explodeSprite3.localScale = StarExplodeScale;
  
            // The coroutine runs at once up to its first wait, so the star is already hidden when
            // this call returns.
            StartCoroutine(DoStarAnimation());
            
            // With a star earned, both star text lines are created empty; they still exist so
            // SetUIPositions can position them.
            starText = AddTextInstance(string.Empty, 0, 0, 1.0f, -2, TextColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
            
            starValue = AddLargeNumberTextInstance(string.Empty, 0, 0, 0.8f, -2, ValueColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
            // Records the star for this level number, which the tier-star count used below can
            // then include.
            GlobalsManager.Instance.SetLevelHasStar(eventArgs.Data.LevelNumber, true);
         }
         else
         {
            starText = AddTextInstance("points", 0, 0, 1.0f, -2, TextColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
         
            // Shows the par value from the level data, while the star test above compared against
            // ScoreManager's ParScore.
            starValue = AddLargeNumberTextInstance(eventArgs.Data.ParScore.ToString(), 0, 0, 0.8f, -2, ValueColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
         }
                  
         // The cast truncates the fractional part; the total is raised before reporting so the
         // reported lifetime score includes this level.
         GlobalsManager.Instance.LifetimeScore += (int) scoreManager.GameScore;      
                                 
         // Report the lifetime score as well as the score for this specific level
         LeaderboardManager.Instance.ReportScore("grp.leaderboard101", GlobalsManager.Instance.LifetimeScore);
         LeaderboardManager.Instance.ReportScore("grp.leaderboard102", (long)scoreManager.GameScore);
         
         // If this was not the final level in the tier, continue on to the next level.
         if(eventArgs.Data.GetLevel() < GlobalsManager.Instance.LevelsPerTier - 1)
         {
            // The lambda captures eventArgs, so the next level number is computed from this level
            // at tap time; LoadLevel then broadcasts it after the one second delay.
            continueButton.onTouchUpInside += (UIButton s) => { AudioManager.Instance.PlaySfx(Sfx.ButtonUp); LoadLevel(s,eventArgs.Data.LevelNumber+1); };
         }
         // This is not the last level of the game, continue to the first level of the next tier.
         else if(!eventArgs.Data.LastLevel)
         {
            // Values are stored on GlobalsManager before ReturnToMenu loads the menu scene; the
            // tier advances from GlobalsManager's own CurrentTier, not from the event's tier.
            continueButton.onTouchUpInside += (UIButton s) => { 
               AudioManager.Instance.PlaySfx(Sfx.ButtonUp); 
               GlobalsManager.Instance.JumpToLoading = true;
               GlobalsManager.Instance.OverrideLoadLevel = 0;
               GlobalsManager.Instance.LoadLevel = eventArgs.Data.LevelNumber + 1;
               GlobalsManager.Instance.CurrentTier = GlobalsManager.Instance.CurrentTier + 1;
               ReturnToMenu(continueButton);                                                                                  
            };
         }
         else
         {
            // Reached only on the final level of the last tier: sets the credits flag and returns
            // to the menu scene.
            continueButton.onTouchUpInside += (UIButton s) => { AudioManager.Instance.PlaySfx(Sfx.ButtonUp); GlobalsManager.Instance.JumpToCredits = true; ReturnToMenu(continueButton); };

         }
			TestFlightPlugin.RecordCheckpoint("Completed level " + eventArgs.Data.LevelNumber);
			// Marked complete before SavePlayerData runs at the end of the handler, so it is saved
			// together with the star and lifetime score.
			GlobalsManager.Instance.SetLevelComplete(eventArgs.Data.LevelNumber, true);
         
         // The tier is written one-based with two digits, so tier index 0 gives a name ending in
         // 01.
         string achievementName = string.Format("grp.Achievement_Stars{0:00}", eventArgs.Data.GetTier() + 1);
         float tierStars = (float)GlobalsManager.Instance.GetTierStars(eventArgs.Data.LevelNumber);
         // tierStars is cast to float before dividing, so the progress is fractional: 3 stars with
         // 12 levels per tier reports 25.
         AchievementManager.Instance.ReportAchievement(achievementName, (tierStars/GlobalsManager.Instance.LevelsPerTier) * 100.0f);
         
         if(eventArgs.Data.LastLevel)
         {
            AchievementManager.Instance.ReportAchievement("grp.Achievement_Done", 100);
         }
		}
		else
		{
         background = UISprite.create(toolkit, "BackgroundImageLose.png", 0, 0, 0);
         background.centerize();
         mainLayout.addChild(new UISprite[] { background });
         
   		// On a loss the screen has no star, prize or score breakdown; it shows only the title,
   		// chapter, total and two buttons.
   		mainMenuButton = UIButton.create(toolkit, "GridButton.png", "GridButtonHighlight.png", 0, 0, -1);
   		mainMenuButton.centerize();
   		mainLayout.addChild(new UISprite[] { mainMenuButton });
         
         retryButton = UIButton.create(toolkit, "RedoButton.png", "RedoButtonHighlight.png", 0, 0, -1);
   		retryButton.centerize();
   		mainLayout.addChild(new UISprite[] { retryButton });
         
         // Total.
         totalText = AddLargeTextInstance("Total", 0, 0, 1.0f, -2, TextColor, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
         totalValue = AddLargeNumberTextInstance(Mathf.FloorToInt(scoreManager.GameScore).ToString(), 0, 0, 1.0f, -2, ValueColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
         
         // Retry the level or go back to the menu
   		retryButton.onTouchUpInside += (UIButton s) => { AudioManager.Instance.PlaySfx(Sfx.ButtonUp); LoadLevel(s,eventArgs.Data.LevelNumber); };
   		mainMenuButton.onTouchUpInside += (UIButton s) => { AudioManager.Instance.PlaySfx(Sfx.ButtonUp); ReturnToMenu(s); };
		}      
      
      // Saves once, after every progress change made above for either outcome.
      GlobalsManager.Instance.SavePlayerData();
      // Runs last, once every element used by the current outcome exists.
      SetUIPositions();
      System.GC.Collect();
	}
#endregion
}
