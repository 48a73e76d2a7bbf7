using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Levels;

/// <summary>
/// ScoreManager class handles all of the data regarding player's score in the level
/// </summary>
public class ScoreManager : MonoBehaviour {

    public static ScoreManager Instance { get; private set; }    			
	
	public ScreenManager atlasManager;
	
	// For parametric functions
	public Quadratic PointsQuadratic; 
	public Quadratic MultiplierQuadratic;
	public Quadratic PerfectGameQuadratic;
	public Quadratic ParTimeQuadratic;
	
	#region Public Members 
	
	/// <summary>
	/// The current multipler
	/// </summary>
	public float Multiplier { get; private set; }
	
	/// <summary>
	/// Gets the game score.  Equal to the total score with bonuses included.
	/// </summary>
	/// <value>
	/// The game score.
	/// </value>
    public float TotalScore { get; set; }
	
	/// <summary>
	/// Gets the largest combo.
	/// Aka the largest amount of blocks in 1 combo that the player has made
	/// </summary>
	/// <value>
	/// The largest combo.
	/// </value>
    public int LargestCombo { get; private set; }
	public int LargestComboScore { get; private set; }
	
	/// <summary>
	/// Gets the total time it took the player to complete the level.
	/// </summary>
	/// <value>
	/// The time.
	/// </value>
    public float TotalTime { get; private set; }
	
	/// <summary>
	/// Gets the largest chain combo.
	/// Aka the largest amount of combos the player has made in a row.
	/// </summary>
	/// <value>
	/// The largest chain.
	/// </value>
    public int LargestChain { get; private set; }
    public int CurrentChain {get; private set; }
	
	/// <summary>
	/// Gets a value indicating whether this level was a perfect game.
	/// Meaning the player didn't drop any blocks during the level.
	/// </summary>
	/// <value>
	/// <c>true</c> if perfect game; otherwise, <c>false</c>.
	/// </value>
    public bool PerfectGame { get; private set; }
	
	public int Pickups { get; private set; }
	
	public float MaxMultiplier = 8f;
	
	public int ParScore           { get; private set; }
    private TimeSpan _ParTime;    
	public bool IsTrackingTime;
	public float ParTimeWarning;

	#endregion
	
	#region Scores
    /// <summary>
    /// Score multiplier for points during a combo, before being multplied by the chain multipler.
    /// </summary>
	public int ComboMultiplier = 500; 

	/// <summary>
	/// Chain multiplier that is applied when the player performs a chain.
	/// </summary>
	public int ChainMultiplier = 500;            	

    /// <summary>
    /// Multiplier applied when the player collects a pickup.
    /// </summary>
	public int PickupMultiplier = 500;

    /// <summary>
    /// Modifier to the score.  Caused by power ups and the like.
    /// </summary>
	[HideInInspector]
	public float Modifier = 1.0f;
    /// <summary>
    /// Stays 1 until InitializeLevel reads the level's tier.
    /// </summary>
    private int Tier = 1;  	
	#endregion
	
	#region Score UI

    /// <summary>
    /// UpdateRate for the run time text that shows up in the top left corner in game.
    /// </summary>
	public float UpdateRate = .5f;  
	
	// Used for in game run time
    private UIText _Text;
	public Vector3 ScorePosition = Vector3.zero;
	public Vector3 TimePosition = Vector3.zero;
	public float ScoreTextScale = 1.0f;
	public float ScoreTextAdvance = 1.0f;
	public UITextInstance ScoreText;
	
	public float TimeTextScale = 1.0f;
	public float TimeTextAdvance = 1.0f;
	public UITextInstance TimeText;
	#endregion
	
	#region Score Notifcation 
	
	/// <summary>
	/// The starting position for the combo score notification.
	/// </summary>
	public Vector3 ScoreStartPosition = Vector3.zero;
	
	/// <summary>
	/// The ending position for the combo score notification.
	/// </summary>
	public Vector3 ScoreEndPosition = Vector3.zero;
	
	/// <summary>
	/// The offset for the multiplier text
	/// </summary>
	public Vector3 MultiplierOffset = Vector3.zero;
	
	/// <summary>
	/// The position of the Reward Notification. (When the player gets a 20+ combo)
	/// </summary>
	public Vector3 RewardPosition = Vector3.zero;

	/// <summary>
	/// Update rate for the score notification
	/// </summary>
	public float ScoreUpdateRate = (1f/15f);
	/// <summary>
	/// Normal scale for the score text in the combo notification
	/// </summary>
	public float ScoreScale = 1.0f;
	
	/// <summary>
	/// Normal scale for the blocks text in the combo notification
	/// </summary>
	public float BlocksScale = 0.6f;
	
	/// <summary>
	/// How long to display the combo notification before starting to move it.
	/// </summary>
	public float ScoreDisplayTime = 1.0f;
	
	/// <summary>
	/// How long the combo notification takes to move from start to end.
	/// </summary>
	public float ScoreMoveTime = 1.0f;
	
	/// <summary>
	/// How fast to shrink the score notification.
	/// </summary>
	public float ScoreScaleRate = 0.9f;
	
	/// <summary>
	/// The combo size to get a huge combo.
	/// </summary>
	public int ComboReward = 1;
	
	/// <summary>
	/// The badge start scale is when the score jumps out at first.
	/// </summary>
	public Vector3 BadgeStartScale = new Vector3(0.8f, 0.8f, 1);
	
	/// <summary>
	/// The badge end scale.
	/// </summary>
	public Vector3 BadgeEndScale = Vector3.one;
	
	/// <summary>
	/// How long it takes for the badge to get to start scale.
	/// </summary>
	public float BadgeStartScaleDuration = .25f;
	
	/// <summary>
	/// How long to wait on the badge is at start scale.
	/// </summary>
	public float BadgeWaitDuration = .25f;
	
	/// <summary>
	/// How long it takes for the badge to get to end scale;
	/// </summary>
	public float BadgeEndScaleDuration = .25f;
	private UIText _TextScore;
	#endregion
	
	#region Local Private Members
	
	/// <summary>
	/// Text for the Combo Notification
	/// </summary>
	private UITextInstance ComboText;
	/// <summary>
	/// Text for the Multiplier Notification
	/// </summary>
	private UITextInstance MultiplierText;
	
	private int Trigger1Score;
	private int Trigger2Score;

	/// <summary>
	/// Flags to see if a score trigger has been hit.
	/// Used in order to know whether message needs to be sent
	/// </summary>
	private bool Trigger1;
	private bool Trigger2;
    #endregion

    #region Properties

    /// <summary>
    /// Is there currently a combo reward animation/ notification playing
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is combo reward active; otherwise, <c>false</c>.
    /// </value>
    [HideInInspector]
    public bool IsComboRewardActive { get; private set; }

	public int PerfectGameScore
	{
		get{
			// Zero unless no block was dropped. The curve is read at Tier+1, so tier 1 reads point
			// 2.
			return PerfectGame ? Mathf.CeilToInt(PerfectGameQuadratic.GetValue(Tier+1)) : 0;
		}
	}
	
	public int ParTimeScore
	{
		get{
			// Whole seconds under par, with played time truncated. Example: par 2:00 and 95 s
			// played gives 25, then ceil(ParTimeQuadratic(25)). Finishing at or over par gives 0.
			int parTimeDiff = (int)_ParTime.Subtract(YourTime).TotalSeconds;
			if (parTimeDiff > 0)
	            return Mathf.CeilToInt( ParTimeQuadratic.GetValue(parTimeDiff) );  
			else
				return 0;
		}
	}
	
	public TimeSpan YourTime {
		get {
			// Truncates to whole seconds. TimeSpan carries seconds past 59 into minutes.
			return new TimeSpan(0, 0, (int)TotalTime);
		}
	}

	/// <summary>
	/// Uses the perfect game and par times along with total score to calculate 
	/// </summary>
	/// <value>
	/// The game score.
	/// </value>
    public float GameScore {
        get {
            // Bonuses are recomputed on every read, so they use PerfectGame and TotalTime as they
            // stand at that moment.
            return TotalScore + PerfectGameScore + ParTimeScore;
        }
    }

	#endregion

	#region MonoBehaviour Functions
	
	// Need this to be a Singleton per level
    private void Awake() {
        useGUILayout = false;

        // Can't be more than 1 score manager at a given time
		if(Instance != null && Instance != this) 
        {
            Debug.LogWarning("Attempting to create ScoreManager when an instance already exists!");
			Destroy(gameObject);
		}
		else if(Instance == null)
		{
			Instance = this;
		}
	}

	// Use this for initialization
	private void Start () {
		uiCamera = UI.Instance.camera;
		mainCamera = Camera.main;
		IsComboRewardActive = false;
        Modifier = 1.0f;
	}

	private void OnDestroy()
	{
		if (Instance == this)
            Instance = null;
	}
		
	private void StartTrackingTime()
	{
		IsTrackingTime = true;
		TimeText.hidden = false;
		// Started by name so that StopCoroutine("MonitorTime") in StopTrackingTime matches it.
		StartCoroutine("MonitorTime");
	}
	
	private void StopTrackingTime()
	{
		IsTrackingTime = false;
		TimeText.hidden = true;
		StopCoroutine("MonitorTime");
	}

    #endregion

    #region Coroutines

    private IEnumerator MonitorTime()
    {
        int wholeTime = 0;
        while (true)
        {
            // A tutorial holds the clock by clearing IsTrackingTime; it runs on once set again.
            if (!IsTrackingTime)
            {
                yield return null;
                continue;
            }
            // Time advances by UpdateRate per step, not by measured frame time. The first step
            // counts immediately on each start or resume.
            TotalTime += UpdateRate;
            float parTimeSeconds = (float)_ParTime.TotalSeconds;
            float delta = parTimeSeconds - TotalTime;
            int tick = (int)Mathf.FloorToInt(delta);
            // Fires once per change of whole second while 1 to 10 seconds remain. Example: par 60
            // and TotalTime 50.5 give tick 9 and a warning. At 51.0 tick is still 9, so it does
            // not repeat.
            if (tick != wholeTime && tick > 0 && tick <= 10)
            {
                AudioManager.Instance.PlaySfx(Sfx.ClockWarning);
                GameplayManager.Instance.FlashClockBox();
            }

            // Fires when remaining time drops below one second. wholeTime restarts at 0 on each
            // run, so resuming inside that last second does not fire it again.
            if (tick != wholeTime && tick == 0)
            {
                AudioManager.Instance.PlaySfx(Sfx.ParTimeWarning);
                GameplayManager.Instance.SetTimeExpired();
            }
            wholeTime = tick;
            if (delta > 0)
            {
                TimeSpan timer = new TimeSpan(0, 0, (int)delta);
                // Format codes are ignored for string arguments, so minutes are not padded: 65
                // seconds shows as 1:05.
                TimeText.text = string.Format("{0:00}:{1:00}", timer.Minutes.ToString(), timer.Seconds.ToString("D2"));
            }
            else
            {
                TimeText.text = "0:00";
            }
            yield return new WaitForSeconds(UpdateRate);
        }
    }

    #endregion
    #region Functions
   

    /// <summary>
    /// Resets the score manager in preperation for a new level (or restart of the level)
    /// </summary>
    public void InitializeLevel(LevelBase data)
    {
        TotalScore = 0;
        LargestCombo = 0;
        LargestComboScore = 0;
        TotalTime = 0;

        Multiplier = 1;
			
		LargestChain = 0;
		CurrentChain = 0;
		
		PerfectGame = true;
		Pickups = 0;
					
		// What tier is this level in, determines difficulty of "Perfect Score"
		Tier = data.GetTier();
		// The flags reset here so each threshold is broadcast at most once per level.
		Trigger1 = false;
		Trigger2 = false;
		
		Trigger1Score = data.Trigger1Score;
		Trigger2Score = data.Trigger2Score;
			
		IsComboRewardActive = false;

		// These atlases must be set before OnGameStartEvent adds text instances to them.
		_Text = atlasManager.GameplayHeader;
		_TextScore = atlasManager.GameplayScore;

        _ParTime = data.ParTime;
        ParScore = data.ParScore;
    }

    public void UnloadLevel()
    {
        // Coroutines stop first so MonitorTime and the notification no longer write to text
        // instances that are about to be deleted. All four instances must already exist from
        // OnGameStartEvent.
        StopAllCoroutines();

        _Text.deleteText(ScoreText.textIndex);
        _Text.deleteText(TimeText.textIndex);

        _TextScore.deleteText(ComboText.textIndex);
        _TextScore.deleteText(MultiplierText.textIndex);

        if (IsComboRewardActive)
        {
            IsComboRewardActive = false;
        }
    }
	
	/// <summary>
	/// Creates the combo notification that appears above the just placed blocks.
	/// </summary>
	/// <param name='points'>
	/// Points gained by user
	/// </param>
	/// <param name='blocks'>
	/// Blocks that gave the user the given points.
	/// </param>
	private void StartComboNotification(float points, float blocks)
	{	
		// Restarts the animation so a new combo replaces the one on screen instead of two
		// animating at once.
		StopCoroutine("DoComboNotification");
		
		ComboText.setScaleForAllLetters(ScoreScale);
		MultiplierText.setScaleForAllLetters(BlocksScale);
		
		ComboText.text = string.Format("{0:0} points", points);
		MultiplierText.text = string.Format("{0:0} blocks", blocks);
		ComboText.hidden = false;
		MultiplierText.hidden = false;
			
		ComboText.localPosition = ScoreStartPosition;
		MultiplierText.localPosition = ScoreStartPosition + MultiplierOffset;
		ScoreCurrentPosition = 0.0f;
		
		StartCoroutine("DoComboNotification");
	}
	private float ScoreCurrentPosition;
	
	private IEnumerator DoComboNotification()
	{
		yield return new WaitForSeconds(ScoreDisplayTime);
		
		// Fraction of the path covered per step. With ScoreMoveTime 1 and ScoreUpdateRate 1/15
		// this is 1/15, so about 15 steps. At 0.9 per step, the text ends near 0.9^15 ≈ 0.21 of
		// its starting size.
		float MoveRate = (1f / ScoreMoveTime) * ScoreUpdateRate;
		Vector3 offset = MultiplierOffset;
		while (ScoreCurrentPosition < 1.0f)
		{
			ScoreCurrentPosition += MoveRate;
			// The last step can push the position past 1. Vector3.Lerp clamps it to the end point.
			Vector3 currentPos = Vector3.Lerp(ScoreStartPosition, ScoreEndPosition, ScoreCurrentPosition);
			
			// The offset shrinks along with the text, so the blocks line keeps its place relative
			// to the shrinking score.
			offset *= ScoreScaleRate;
			ComboText.setScaleForAllLetters(ComboText.scale * ScoreScaleRate);
			MultiplierText.setScaleForAllLetters(MultiplierText.scale * ScoreScaleRate);
            
			ComboText.localPosition = currentPos;
			MultiplierText.localPosition = currentPos + offset;
			
			yield return new WaitForSeconds(ScoreUpdateRate);
		}
		
		ComboText.hidden = true;
		MultiplierText.hidden = true;
	}
	
	public override string ToString()
	{
		return string.Format ("[ScoreManager: Level {6}, TotalScore={0}, GameScore={1}, LargestCombo={2}, TotalTime={3}, LargestChain={4}, PerfectGame={5}]", 
			TotalScore, GameScore, LargestCombo, TotalTime, LargestChain, PerfectGame, MapManager.Instance.Data.LevelNumber);
	}
	
	public override int GetHashCode ()
	{
		return base.GetHashCode ();
	}
	
	// Camera used in Reward Badge coroutine
	Camera uiCamera;
    Camera mainCamera;
	private IEnumerator DoRewardBadge(Vector3 position)
	{
		// We have to find the camera
		if (!uiCamera)
		{
            uiCamera = UI.Instance.UICamera;
            mainCamera = Camera.main;
		}
		
		// Convert from world to screen position, to get position for the badge
		Vector3 deformedPos = ShadedSphereDeformer.CalculateDeformedPosition((int)position.x, (int)position.y, (int)position.z);
		// Projected through the main camera to screen space, then back into the UI camera's world,
		// so the badge sits over the blocks. Its z is fixed at 2.
		Vector3 screenPos = mainCamera.WorldToScreenPoint(deformedPos);
		Vector3 worldPos = uiCamera.ScreenToWorldPoint(screenPos);
        UISprite rewardBadge = UISprite.create(atlasManager.HUD, "ComboReward.png", 0, 0, 2);
		rewardBadge.localPosition = new Vector3(worldPos.x, worldPos.y, 2);
		rewardBadge.localScale = BadgeStartScale;	
        UIAnimation anim1 = rewardBadge.scaleTo(BadgeStartScaleDuration, BadgeStartScale, Easing.Quartic.easeOut);         
		yield return anim1.chain();
		yield return new WaitForSeconds(BadgeWaitDuration);
        if (rewardBadge != null)
		{
            UIAnimation anim = rewardBadge.scaleTo(BadgeEndScaleDuration, BadgeEndScale, Easing.Quartic.easeOut);
			yield return anim.chain();			
		}
        if (rewardBadge != null)
			atlasManager.HUD.removeElement(rewardBadge);
	}
	
	#endregion

	#region EventHandlers
    /// <summary>
    /// Called when the player causes a combo that is worth giving points for.
    /// </summary>
    /// <param name="eventArgs">Event arguments</param>
    public void OnAwardScoreEvent(OnAwardScoreEventHandler eventArgs)
    {				
        // Get points from our curve
        float points = eventArgs.Points;
		// Raw points are the combo size. The curve turns them into base points, rounded up.
		float pointsToAdd = Mathf.Ceil(PointsQuadratic.GetValue(points));

        // Add Points to total score with multiplier
        float scoreWithMultiplier = pointsToAdd * Multiplier;
        // Uses the multiplier earned by the previous combo in the chain. Modifier reaches
        // TotalScore but not the amount shown in the notification. Example: curve 120, Multiplier
        // 2 and Modifier 1 add 240.
        TotalScore += scoreWithMultiplier * Modifier;

        // Check if this was the largest combo
		int currentCombo = Mathf.CeilToInt(points);
        LargestCombo = Mathf.Max(LargestCombo, currentCombo);
        LargestComboScore = Mathf.Max(LargestComboScore, Mathf.CeilToInt(pointsToAdd));

        // Pre-increment: the chain counts this combo before the largest chain and the next
        // multiplier are taken.
        LargestChain = Mathf.Max(++CurrentChain, LargestChain);
		if (points >= 20 && MapManager.Instance.Data.LevelNumber > 7)
		{
			AchievementManager.Instance.ReportAchievement("grp.Achievement_CliffordsCombo", 100);		
		}

        // Update current multiplier
        float nextMultiplyValue = Mathf.Ceil(MultiplierQuadratic.GetValue(CurrentChain));
		// Rounded up and capped at MaxMultiplier. It applies to the next combo, and
		// OnImperfectGameEvent sets it back to 1.
		Multiplier = (float)Mathf.Min(nextMultiplyValue, MaxMultiplier);
		
        if (scoreWithMultiplier <= 0)
        {
            Debug.LogError("You got 0 points for a combo! This shouldn't happen");
        }
        ScoreText.text = String.Format("{0:000000}", TotalScore);

		// One combo can cross both thresholds, which sends both events in order.
		if (!Trigger1 && TotalScore >= Trigger1Score)
        {
            Debug.Log("Trigger score 1 reached: " + Trigger1Score);						
			Trigger1 = true;	
			GameUtility.BroadcastMessage(OnScoreEventHandler.EventName, new OnScoreEventHandler(gameObject, ScoreEvent.Trigger1));				
		}
		
		if (!Trigger2 && TotalScore >= Trigger2Score)
        {
            Debug.Log("Trigger score 2 reached: " + Trigger2Score);			
			Trigger2 = true;
			GameUtility.BroadcastMessage(OnScoreEventHandler.EventName, new OnScoreEventHandler(gameObject, ScoreEvent.Trigger2));					
		}

		// Only player drops start or end the reward. While one is active, the next player combo
		// ends it rather than starting another.
		if ((eventArgs.Type == DropType.User) && !IsComboRewardActive && currentCombo >= ComboReward && !MapManager.Instance.IsGameEnding)
		{
			AchievementManager.Instance.ReportAchievement("grp.Achievement_ExplosiveCombo", 100);
			IsComboRewardActive = true;
			GameUtility.BroadcastMessage(OnStartHighComboEventHandler.EventName, new OnStartHighComboEventHandler(gameObject));
			StartCoroutine(DoRewardBadge(eventArgs.Position));

		}
		else
		if ((eventArgs.Type == DropType.User) && IsComboRewardActive)
		{
			IsComboRewardActive = false;
			GameUtility.BroadcastMessage(OnEndHighComboEventHandler.EventName, new OnEndHighComboEventHandler(gameObject, false));
		}
		// A combo that starts the reward shows the badge instead of the points notification.
		if (!IsComboRewardActive)
        	StartComboNotification(scoreWithMultiplier, eventArgs.Points);
	}

	public void OnStartTimerEvent(OnStartTimerEventHandler eventArgs)
	{
		StartTrackingTime();
	}
	
	/// <summary>
	/// Called when the game is starting, aka the counting at beginning.
	/// </summary>
	/// <param name="eventArgs">Event arguments.</param>
	public void OnGameStartEvent(OnGameStartHandler eventArgs)
	{											
		ScoreText = _Text.addTextInstance(string.Format("{0:000000}", TotalScore), 0, 2, ScoreTextScale, ScoreTextAdvance, 0, new Color[]{Color.white}, UITextAlignMode.Right, UITextVerticalAlignMode.TextCenter);
		ScoreText.localPosition = ScorePosition;
		TimeText = _Text.addTextInstance(string.Empty, 0, 0, TimeTextScale, TimeTextAdvance, 2, new Color[]{Color.white}, UITextAlignMode.Right, UITextVerticalAlignMode.TextCenter);
		TimeText.localPosition = TimePosition;
		
		ComboText = _TextScore.addTextInstance(string.Empty, 0, 0, ScoreScale, ScoreScale, 2, new Color[]{Color.white}, UITextAlignMode.Left, UITextVerticalAlignMode.TextCenter);
		ComboText.hidden = true;
		
		MultiplierText = _TextScore.addTextInstance(string.Empty, 0, 0, BlocksScale, BlocksScale, 2, new Color[]{Color.white}, UITextAlignMode.Left, UITextVerticalAlignMode.TextBaseline);
		MultiplierText.hidden = true;
		
		StartTrackingTime();
	}
	
	/// <summary>
	/// Stops clock from ticking
	/// </summary>
	public void OnStopTimerEvent(OnStopTimerEventHandler eventArgs)
	{
		StopTrackingTime();
	}
			
	/// <summary>
	/// Called when the game starts ending after last block is placed.
	/// </summary>
	/// <param name="eventArgs">Event arguments.</param>
	public void OnGameOverStartEvent(OnGameOverStartEventHandler eventArgs)
	{
	    StopTrackingTime();
		
		// if reward was on, stop it
		if (IsComboRewardActive)
		{
			// IsComboRewardActive stays true here. UnloadLevel clears it later without another
			// broadcast.
			GameUtility.BroadcastMessage(OnEndHighComboEventHandler.EventName, new OnEndHighComboEventHandler(gameObject, true));
		}
	}

    public void OnGameResetEvent(OnGameResetEventHandler eventArgs)
    {
        StopTrackingTime();
        UnloadLevel();
    }

	/// <summary>
	/// Called when game is giving up control to outside sources (browser)
	/// </summary>
	/// <param name='eventArgs'>
	/// Event arguments.
	/// </param>
    public void OnGameOverEvent(OnGameOverHandler eventArgs)
    {
		StopTrackingTime();
        UnloadLevel();
		// ToString reads MapManager.Instance.Data, so that must still be loaded here.
		Debug.Log(Instance.ToString());
    }

    /// <summary>
    /// Called when player's progress is reset.
    /// </summary>
    /// <param name="eventArgs">Event arguments.</param>
    public void OnImperfectGameEvent(OnImperfectGameEventHandler eventArgs)
    {
        // Reset current chain
        CurrentChain = 0;
        // Losing a block ends the chain and removes the perfect-game bonus for the rest of the
        // level.
        Multiplier = 1.0f;		
        PerfectGame = false;

        // Player lost their beautiful chain, no cookie for them
        if (IsComboRewardActive)
        {
            IsComboRewardActive = false;
            GameUtility.BroadcastMessage(OnEndHighComboEventHandler.EventName, new OnEndHighComboEventHandler(gameObject, true));
        }
    }
	
	//
	// Bonuses
	//
	
	public void OnPickupAwardedEvent(OnPickupAwardedEventHandler eventArgs)
	{
		Pickups++;
	}
		
	private void OnRequestPauseEvent(OnRequestPauseEventHandler eventArgs)
	{		
		// Resuming restarts MonitorTime. TotalTime is kept, so the clock continues from where it
		// paused.
		if (eventArgs.Pause)
			StopTrackingTime();
		else
			StartTrackingTime();
		
	}
	#endregion

}
