/*
 * Runs one level's play loop as a single scene-wide instance: it draws pieces from a weighted
 * table into a queue, shows the next three on a rotating HUD gear, and places a shadow of the
 * front piece at the input position. InitializeLevel builds the HUD and timer sprites and fills
 * the queue. The game-start event then starts QueueMonitor, which drains the drop timer and forces
 * a drop when it runs out. HandleCombo and HandleExplosion score what the map reports, add timer
 * time or cost a timer stage. The remaining event handlers pause, end or reset play by stopping
 * coroutines and sliding or removing the HUD.
 */
using UnityEngine;
using Levels;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameplayManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only while it still points at this component, so a
	/// duplicate that destroys itself never clears the live instance.
	/// </summary>
	public static GameplayManager Instance { get; private set; }

#region Probabilities
	public ETutorials LevelTutorial = ETutorials.None;
	
	[SerializeField, ProbabilityField("I", "_IShapeProbability")]
	private int _IShapeProbability = 1;

	[SerializeField, ProbabilityField("I2", "_I2ShapeProbability")]
	private int _I2ShapeProbability = 1;
	
	[SerializeField, ProbabilityField("L", "_LShapeProbability")]
	private int _LShapeProbability = 1;
	
	[SerializeField, ProbabilityField("J", "_L2ShapeProbability")]
	private int _L2ShapeProbability = 1;

	[SerializeField, ProbabilityField("Double-J", "_T2ShapeProbability")]
	private int _T2ShapeProbability = 1;
	
	[SerializeField, ProbabilityField("Double-L", "_T3ShapeProbability")]
	private int _T3ShapeProbability = 1;

	[SerializeField, ProbabilityField("O", "_OShapeProbability")]
	private int _OShapeProbability = 1;

	[SerializeField, ProbabilityField("Z", "_ZShapeProbability")]
	private int _ZShapeProbability = 1;

	[SerializeField, ProbabilityField("Z2", "_Z2ShapeProbability")]
	private int _Z2ShapeProbability = 1;

	public EPieces NextPiece { get; private set; }

	/// <summary>
	/// Weighted draw table: each shape appears once per unit of its weight and is grouped by shape.
	/// It is built only by RecomputeProbabilities, so that method or one of the weight setters must
	/// run before GetRandomPiece or InitializeLevel.
	/// </summary>
	private EPieces[] Probabilities;

	/// <summary>
	/// Every weight setter rebuilds the whole draw table at once, so several weight changes in a
	/// row each cost a full rebuild.
	/// </summary>
	public int IShapeProbability
	{
		get
		{
			return this._IShapeProbability;
		}
		set
		{
			this._IShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int I2ShapeProbability
	{
		get
		{
			return this._I2ShapeProbability;
		}
		set
		{
			this._I2ShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int LShapeProbability
	{
		get
		{
			return this._LShapeProbability;
		}
		set
		{
			this._LShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int L2ShapeProbability
	{
		get
		{
			return this._L2ShapeProbability;
		}
		set
		{
			this._L2ShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int T2ShapeProbability
	{
		get
		{
			return this._T2ShapeProbability;
		}
		set
		{
			this._T2ShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int T3ShapeProbability
	{
		get
		{
			return this._T3ShapeProbability;
		}
		set
		{
			this._T3ShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int OShapeProbability
	{
		get
		{
			return this._OShapeProbability;
		}
		set
		{
			this._OShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int ZShapeProbability
	{
		get
		{
			return this._ZShapeProbability;
		}
		set
		{
			this._ZShapeProbability = value;
			RecomputeProbabilities();
		}
	}

	public int Z2ShapeProbability
	{
		get
		{
			return this._Z2ShapeProbability;
		}
		set
		{
			this._Z2ShapeProbability = value;
			RecomputeProbabilities();
		}
	}
#endregion

	/// <summary>
	/// Number of pieces drawn into NextPieces at level start. Only the first _HUDQueueSize of them
	/// get buttons, and SetHUDPositions and the gear rotation address button slots 0 to 2, so it
	/// needs to be at least 3.
	/// </summary>
	public int QueueSize = 3;

	/// <summary>
	/// lastResult and lastResultCount together track the last drawn shape and how many times in a
	/// row it came up; GetRandomPiece uses them to break up repeats.
	/// </summary>
	private EPieces lastResult;
	private int lastResultCount;

	public GameObject IShadow;
	public GameObject I2Shadow;
	public GameObject LShadow;
	public GameObject L2Shadow;
	public GameObject OShadow;
	public GameObject TShadow;
	public GameObject T2Shadow;
	public GameObject T3Shadow;
	public GameObject T4Shadow;
	public GameObject ZShadow;
	public GameObject Z2Shadow;

	public GameObject IShadowEM;
	public GameObject I2ShadowEM;
	public GameObject LShadowEM;
	public GameObject L2ShadowEM;
	public GameObject OShadowEM;
	public GameObject TShadowEM;
	public GameObject T2ShadowEM;
	public GameObject T3ShadowEM;
	public GameObject T4ShadowEM;
	public GameObject ZShadowEM;
	public GameObject Z2ShadowEM;

	public float ShadowOffset = 0.85f;
	public int LargeComboPieces = 12;
	public int MediumComboPieces = 7;
	public int LayersForSphereTurn2 = 4;
	public int LayersForSphereTurn3 = 6;
	public int LayersForSphereTurn4 = 8;
	public int LayersForSphereTurn5 = 10;

	private Queue<EPieces> NextPieces = new Queue<EPieces>();

	private GameObject _shadowPiece;
	private GameObject _emPiece;

	private ShadedSphereDeformer _shadowDeformer;
	private ShadedSphereDeformer _emDeformer;

	public ShadedSphereDeformer ShadowController
	{
		get
		{
			return this._shadowDeformer;
		}
	}

	public ShadedSphereDeformer EMController
	{
		get
		{
			return this._emDeformer;
		}
	}
	
	public ScreenManager atlasManager;

	public Vector2 Anchor = Vector2.zero;
	public Vector3 QueueBasePosition = Vector3.zero;
	public Vector3 QueueBasePosition2 = Vector3.zero;
	public Vector3 QueuePieceBoxPosition = Vector3.zero;
	public float GearRadius = 150f;
	public float PieceDepth = -3f;
	/// <summary>
	/// Queue slots lie on a circle of GearRadius around QueueBasePosition2, and Start negates the
	/// sine. Slot 1 at pi/4 lands at (0.707R, -0.707R), slot 2 keeps its default angle of zero at
	/// (R, 0), and slot 3 at 7pi/4 lands at (0.707R, +0.707R): three slots 45 degrees apart.
	/// </summary>
	private float Piece1Angle = (float)(Math.PI / 4.0f); //pi/4
    private float Piece2Angle;
	private float Piece3Angle = (float)(7.0f / 4.0f * Math.PI); //7pi/4
    private Vector3 Piece1Position = Vector3.zero;
    private Vector3 Piece2Position = Vector3.zero;
    private Vector3 Piece3Position = Vector3.zero;
    
	/// <summary>
	/// Angle between neighbouring slots. Each advance of the queue starts every button one
	/// RotationOffset back and animates it forward into its slot.
	/// </summary>
	private float RotationOffset = (float)(Math.PI / 4.0f); //pi/4
	public float RotationTime = 1.0f;
	/// <summary>
	/// With the default RotationTime of 1 s, DoGearRotation takes about 15 steps of 1/15 s each.
	/// </summary>
	public float RotationUpdateRate = 0.06666667f;	// 15 Hz

	public bool IsRotating { get; private set; }
	public MagnetState CurrentMagnetState { get; private set; }

	public EPieces CurrentMagnetPiece
	{
		get
		{
			return this.magnetPiece;
		}
	}

	private UIAbsoluteLayout HUDLayout;
	private UISprite HUDGear;
	private UISprite HUDPieceBox;
	private UIHighlightableSprite[] _HUDQueueButtons;

	private UIButton pauseButton;
	public Vector3 PauseButtonPosition = Vector3.zero;

	private EPieces magnetPiece = EPieces.None;

	public Vector3 LargeScale = Vector3.one;
	public Vector3 SmallScale = Vector3.one;
	
	public Vector3 HUDSmallGearPosition = Vector3.zero;
	public Vector3 HUDBeltPosition = Vector3.zero;
	public Vector3 HUDBorderPosition = Vector3.zero;

	private UISprite HUDSmallGear;
	private UISprite HUDBelt;
	private UISprite HUDBorder;

    private int _HUDQueueSize = 3;

	public float CleanTimePerUnit = 0.5f;
	public float CleanupDelay = 0.5f;

	private UISprite _scoreFaceNormal;
	public Vector3 ScoreFacePosition = Vector3.zero;
	
	private UIHighlightableSprite ParClockBox;
	public Vector3 ParClockPosition = Vector3.zero;

	public float TimerMonitorRate = 0.1f;
	public float TimeoutStart = 5.0f;
	public float TimeoutBlinkOn = 1.0f;
	public float TimeoutBlinkOff = 1.0f;
	public bool TimeoutEnabled = true;
	/// <summary>
	/// Backing field for TimerHighlightEnabled. Its setter walks timerPieces, so it may only be
	/// switched off after InitializeLevel has created them.
	/// </summary>
	private bool _TimerHighlightEnabled = true;
	private bool pieceWarning = false;
	/// <summary>
	/// _pieceTimeout is the level's full drop time in seconds. _pieceCurrentTime counts down from
	/// it and can go below zero once it times out.
	/// </summary>
	private float _pieceTimeout;
	private float _pieceCurrentTime;

	private float _lastValue;

	private UISprite prizeBadge;
	public Vector3 PrizeBadgePosition = Vector3.zero;

	public int NumberOfTimerPieces = 36;

	/// <summary>
	/// Indexed in reverse against the sprites: timerPieces[i] uses position NumberOfTimerPieces - i
	/// - 1. Both arrays must hold at least NumberOfTimerPieces entries, and timerStagePositions at
	/// least as many as timerPiecesByStage.
	/// </summary>
	public Vector3[] timerPiecePositions;
	public Vector3[] timerStagePositions;
	public Vector3 timerPieceBasePosition = Vector3.zero;
	private UIAbsoluteLayout timerLayout;
	private UIThreeStateSprite[] timerPieces;
	/// <summary>
	/// Cap on the visible timer, in timer pieces, for each stage; its length sets the number of
	/// stages. Losing a stage moves to the next entry, and the time caps at entry × (_pieceTimeout
	/// / NumberOfTimerPieces).
	/// </summary>
	public int[] timerPiecesByStage;
	private int NumberOfTimerStages;
	private int timerCurrentStage;
	private UIHighlightableSprite[] timerStages;

	public int TimerStagesCycles = 2;
	public float TimerStagesBlinkOnTime = 0.25f;
	public float TimerStagesBlinkOffTime = 0.25f;

	public float EMTimerScale = 0.5f;
	public float GearShakeUpdateRate = 0.1f;
	public float SmallGearRotationScale = 0.5f;
	private UISprite timerShine;
	public Vector3 timerShinePosition;

	private int NumberOfPieceTypes = 0;

	public float QueueTimerStartDelay = 5f;
	/// <summary>
	/// Delay before the first QueueMonitor run starts draining. QueueMonitor zeroes it after that
	/// wait, so restarts after a pause begin draining at once.
	/// </summary>
	private float QueueTimerTime = 5f;

	public float ShadowCreateTime = 0.25f;
	public float ShadowDieTime = 0.25f;

	public float EMCreateTime = 0.05f;
	public float EMDieTime = 0.05f;
	public float EMMatchTime = 0.25f;
			
	public float EMDefaultAlpha = 0.5f;
	public float EMMatchedAlpha = 0.9f;

	public Vector3 SmallGearRotationSpeed = new Vector3(0f, 0f, 0.01f);

    public bool IsWarningActive { get { return pieceWarning; } }
    private bool PauseTimer = false;

	public GameState _GameState { get; private set; }

	public bool IsPausing { get { return _GameState == GameState.Pausing; } }
	public bool IsPlaying { get { return _GameState == GameState.Playing; } }
	public bool IsEnding { get { return _GameState == GameState.Ending; } }
	
	/// <summary>
	/// Multiplies how fast the drop timer drains and divides the warning blink and gear-shake
	/// waits. The EM value of 0.5 halves the drain and doubles those waits.
	/// </summary>
	public float TimerScale { get; private set; }

	public float UISlideVelocity = 0.4f;
	public Vector3 OffscreenUIPosition = new Vector3(-200f, 0f, 0f);

	public bool TimerHighlightEnabled
	{
		get
		{
			return _TimerHighlightEnabled;
		}
		set
		{
			_TimerHighlightEnabled = value;
			if (!_TimerHighlightEnabled)
			{
				for (int i = 0; i < NumberOfTimerPieces; ++i)
				{
					timerPieces[i].SetState(UIThreeStateSprite.EState.ENormal);
				}
			}
		}
	}

	public int NumberOfMoves
	{
		get;
		private set;
	}

	void Awake()
	{
		useGUILayout = false;

		// A second manager destroys its whole GameObject and keeps the existing Instance.
		if (null != Instance && Instance != this)
		{
			Debug.LogWarning("Attempting to create GameplayManager when an instance already exists!");
			UnityEngine.Object.Destroy(this.gameObject);
			return;
		}
		
		if (null == Instance)
		{
			Instance = this;
		}
	}

	// Use this for initialization
	private void Start() 
	{
		CurrentMagnetState = MagnetState.Inactive;
		this._GameState = GameState.Initializing;

		// Computed once here, so changing GearRadius, the angles or QueueBasePosition2 later only
		// affects the rotation animation and not the resting slots.
		Piece1Position = new Vector3(GearRadius * Mathf.Cos(Piece1Angle), -GearRadius * Mathf.Sin(Piece1Angle), PieceDepth) + QueueBasePosition2;
		Piece2Position = new Vector3(GearRadius * Mathf.Cos(Piece2Angle), -GearRadius * Mathf.Sin(Piece2Angle), PieceDepth) + QueueBasePosition2;
		Piece3Position = new Vector3(GearRadius * Mathf.Cos(Piece3Angle), -GearRadius * Mathf.Sin(Piece3Angle), PieceDepth) + QueueBasePosition2;
	}

	void OnDestroy()
	{
		if (this == Instance)
		{
			Instance = null;
		}
	}

	public void InitializeLevel(LevelBase levelData, int level)
	{
		// Builds the whole level HUD. Sprites are added to HUDLayout in back-to-front order, while
		// the timer sprites go into their own timerLayout so they can be removed separately when
		// the game ends.
		this._HUDQueueButtons = new UIHighlightableSprite[this._HUDQueueSize];

		this.HUDLayout = new UIAbsoluteLayout();
		this.HUDLayout.positionFromTopLeft(this.Anchor.y, this.Anchor.x);
		
		this.pauseButton = UIButton.create(this.atlasManager.HUD, "Pause.png", "PauseHighlight.png");
		this.pauseButton.onTouchUpInside += new UIButton.UIButtonTouchUpInside(this.OnPauseButton);
		
		this.HUDSmallGear = UISprite.create(this.atlasManager.HUD, "NextPieceGear.png");
		HUDLayout.addChild(this.HUDSmallGear);
		this.HUDSmallGear.centerize();
		
		this.HUDBelt = UISprite.create(this.atlasManager.HUD, "IncTimerBelt.png");
		HUDLayout.addChild(this.HUDBelt);
		this.HUDBelt.centerize();
		
		this.HUDGear = UISprite.create(this.atlasManager.HUD, "PieceGear.png");
		HUDLayout.addChild(this.HUDGear);
		this.HUDGear.centerize();
		
		this.HUDBorder = UISprite.create(this.atlasManager.HUD, "IncTimerBorder.png");
		HUDLayout.addChild(this.HUDBorder);
		this.HUDBorder.centerize();
		
		this.HUDPieceBox = UISprite.create(this.atlasManager.HUD, "QueueBox.png");
		this.HUDLayout.addChild(this.HUDPieceBox);

		this.ParClockBox = UIHighlightableSprite.create(this.atlasManager.HUD, "ClockBox.png", "ClockBoxHighlight.png");
		this.HUDLayout.addChild(this.ParClockBox);

		this._scoreFaceNormal = UISprite.create(this.atlasManager.HUD, "ScoreBox.png");
		this.HUDLayout.addChild(this._scoreFaceNormal);

		//Timer

		this.NumberOfTimerStages = this.timerPiecesByStage.Length;
		this.timerCurrentStage = 0;
		this.PauseTimer = false;

		this.timerLayout = new UIAbsoluteLayout();
		this.timerStages = new UIHighlightableSprite[this.NumberOfTimerStages];
		// Stage sprites are numbered in reverse: with 3 stages, index 0 loads Stage_03 and takes
		// timerStagePositions[2]. DoLooseStage hides stages from the high indices downward.
		for (int i = 0; i < this.NumberOfTimerStages; ++i)
		{
			this.timerStages[i] = UIHighlightableSprite.create(this.atlasManager.HUD, string.Format("Stage_{0:00}.png", NumberOfTimerStages - i), string.Format("StageHighlight_{0:00}.png", NumberOfTimerStages - i));
			this.timerStages[i].centerize();
			this.timerLayout.addChild(this.timerStages[i]);
			this.timerStages[i].localPosition = this.timerStagePositions[this.NumberOfTimerStages - i - 1] + this.timerPieceBasePosition;
		}
		this.timerPieces = new UIThreeStateSprite[this.NumberOfTimerPieces];
		for (int i = 0; i < this.NumberOfTimerPieces; ++i)
		{
			this.timerPieces[i] = UIThreeStateSprite.create(this.atlasManager.HUD, string.Format("Timer{0:00}.png", this.NumberOfTimerPieces - i), string.Format("Timer{0:00}_Highlight.png", this.NumberOfTimerPieces - i), string.Format("Timer{0:00}_HighlightRed.png", this.NumberOfTimerPieces - i));
			this.timerPieces[i].centerize();
			this.timerLayout.addChild(this.timerPieces[i]);
			this.timerPieces[i].localPosition = this.timerPiecePositions[this.NumberOfTimerPieces - i - 1] + this.timerPieceBasePosition;
			// All pieces start lit; QueueMonitor switches them to normal once its start delay has
			// passed.
			this.timerPieces[i].SetState(UIThreeStateSprite.EState.ELighted);
		}

		this.timerShine = UISprite.create(this.atlasManager.HUD, "TimerShine.png");
		this.HUDLayout.addChild(this.timerShine);
		this.timerShine.centerize();

		// Fills the queue and makes a button for each of the first three pieces, so button i shows
		// queue entry i at start.
		for (int i = 0; i < QueueSize; ++i)
		{
            EPieces piece = GetRandomPiece();
            NextPieces.Enqueue(piece);
            if (i < _HUDQueueSize)
            {
                string[] buttonImage = GetButtonImageByType(piece);
                _HUDQueueButtons[i] = UIHighlightableSprite.create(atlasManager.HUD, buttonImage[0], buttonImage[1]);
                _HUDQueueButtons[i].centerize();
            }
		}
		// The front button is highlighted, marking the piece that drops next.
		_HUDQueueButtons[0].highlighted = true;

		if (GlobalsManager.Instance.GetLevelComplete(level))
		{
			this.prizeBadge = UISprite.create(this.atlasManager.prizes, string.Format("Level_{0:000}_Prize_Small.png", level));
		}
		else
		{
			this.prizeBadge = UISprite.create(this.atlasManager.prizes, string.Format("Level_{0:000}_Sil_Small.png", level));
		}

		this.prizeBadge.centerize();
		this.HUDLayout.addChild(this.prizeBadge);

		// Needs the queue already filled, because the shadow shape comes from PeekNextPiece.
		CreateShadow();
			
		// Timer starts full. State moves to Intro here and only reaches Playing on the game-start
		// event, which starts the countdown.
		this._pieceTimeout = (float)levelData.DropTime.TotalSeconds;
		this._pieceCurrentTime = this._pieceTimeout;
		this.pieceWarning = false;
		this._GameState = GameState.Intro;
		this.TimeoutEnabled = true;
		this.TimerHighlightEnabled = true;
		this.IsRotating = false;
		this.TimerScale = 1.0f;
		this.CurrentMagnetState = MagnetState.Inactive;
		this.magnetPiece = EPieces.None;

		this.LevelTutorial = levelData.LevelTutorial;

		this.QueueTimerTime = this.QueueTimerStartDelay;
		this.NumberOfMoves = 0;

		if (!GameCenterHandler.Instance.IsPlayerAuthenticated)
		{
			GameCenterHandler.Instance.AuthenticatePlayer();
		}

		// Requires the queue buttons and every HUD sprite created above, since SetHUDPositions
		// places them unguarded once HUDLayout exists.
		SetHUDPositions();

		Sfx sphereTurnEffect = Sfx.SphereTurn1;
		// Picks the turn sound by layer count from the highest threshold down. For example, 7
		// layers with the defaults gives SphereTurn3, and fewer than 4 layers keeps SphereTurn1.
		int layers = levelData.Layers.Length;
		if (layers >= LayersForSphereTurn5)
		{
			sphereTurnEffect = Sfx.SphereTurn5;
		}
		else if (layers >= LayersForSphereTurn4)
		{
			sphereTurnEffect = Sfx.SphereTurn4;
		}
		else if (layers >= LayersForSphereTurn3)
		{
			sphereTurnEffect = Sfx.SphereTurn3;
		}
		else if (layers >= LayersForSphereTurn2)
		{
			sphereTurnEffect = Sfx.SphereTurn2;
		}

		AudioManager.Instance.SetSphereTurnEffect(sphereTurnEffect);
		AudioManager.Instance.SetEMTurnEffect(Sfx.BlockEMDrag);
	}

	/// <summary>
	/// Adds time as a number of timer pieces. The count is a quarter of the scoring pieces rounded
	/// up, plus 3 for more than 7, plus 6 when under 12 s remain, capped at the current stage's
	/// limit. Example: 36 s over 36 pieces is 1 s each; 10 pieces with 20 s left gives ceil(2.5) +
	/// 3 = 6 s, so 26 s unless the cap is lower.
	/// </summary>
	void AwardPieceDropTime(int howMany)
	{
		float timePerPiece = this._pieceTimeout / NumberOfTimerPieces;
		float maxTimeForTier = this.timerPiecesByStage[timerCurrentStage] * timePerPiece;
		int bonusPieces = Mathf.CeilToInt(howMany * 0.25f);
		if (howMany > 7)
		{
			bonusPieces += 3;
		}

		if (this._pieceCurrentTime < 12f)
		{
			bonusPieces += 6;
		}

		this._pieceCurrentTime += timePerPiece * bonusPieces;
		this._pieceCurrentTime = Mathf.Min(this._pieceCurrentTime, maxTimeForTier);
	}

	/// <summary>
	/// Refills to the new stage's cap right after a stage is lost; timerCurrentStage must already
	/// have advanced.
	/// </summary>
	void ResetPieceDropTime()
	{
		Debug.Log("Resetting piece time");
		float timePerPiece = this._pieceTimeout / NumberOfTimerPieces;
		float maxTimeForTier = this.timerPiecesByStage[timerCurrentStage] * timePerPiece;
		this._pieceCurrentTime = maxTimeForTier;
	}
	
	public void StartEMTimerScale()
	{
		this.TimerScale = EMTimerScale;
	}

	public void StopEMTimerScale()
	{
		this.TimerScale = 1f;
	}
	
	void StartWarning()
	{
		this.pieceWarning = true;
		this.StartCoroutine("DoWarning");
		this.StartCoroutine("DoGearShake");
	}

	/// <summary>
	/// Safe to call when no warning runs: the end event is broadcast only if one was active, and
	/// the front button's alpha is restored in case the blink stopped on its hidden phase.
	/// </summary>
	void StopWarning()
	{
		if (this.pieceWarning)
		{
			GameUtility.BroadcastMessage(OnEndWarningEventHandler.EventName, new OnEndWarningEventHandler(this.gameObject));
		}

		this.pieceWarning = false;
		this.StopCoroutine("DoWarning");
		this.StopCoroutine("DoGearShake");
        this._HUDQueueButtons[0].color = new Color(1f, 1f, 1f, 1f);
	}
	
	IEnumerator DoWarning()
	{
		GameUtility.BroadcastMessage(OnStartWarningEventHandler.EventName, new OnStartWarningEventHandler(this.gameObject));

		// Both loops also exit on leaving Playing, such as on pause. pieceWarning is then cleared
		// below, so QueueMonitor can start the warning again after resuming.
		while (this.pieceWarning && this._GameState == GameState.Playing)
		{
            this._HUDQueueButtons[0].color = new Color(1f, 1f, 1f, 0f);
			yield return new WaitForSeconds(this.TimeoutBlinkOff / this.TimerScale);
            this._HUDQueueButtons[0].color = new Color(1f, 1f, 1f, 1f);
			yield return new WaitForSeconds(this.TimeoutBlinkOn / this.TimerScale);
		}

		if (this.pieceWarning)
		{
			GameUtility.BroadcastMessage(OnEndWarningEventHandler.EventName, new OnEndWarningEventHandler(this.gameObject));
		}
		// incase this was abruptly ended...
		this.pieceWarning = false;
	}

	IEnumerator DoGearShake()
	{
		// Shakes are offsets from the angles captured here, so the gears jitter around a fixed
		// pose instead of drifting.
		float gearZ = HUDGear.eulerAngles.z;
		float smallGearZ = HUDSmallGear.eulerAngles.z;
		// Starts at 1 so the warning sound plays on the first shake. After that it plays once
		// every 1/GearShakeUpdateRate steps, which is 10 steps at the default 0.1.
		float shakeRatio = 1f;
		while (this.pieceWarning && this._GameState == GameState.Playing)
		{
			if (shakeRatio >= 1f)
			{
				AudioManager.Instance.PlaySfx(Sfx.QueueWarning);
				shakeRatio -= 1f;
			}
			shakeRatio += GearShakeUpdateRate;

			const float range = 5f;
			float rotation = UnityEngine.Random.value * range;
			float direction = Mathf.Sign(UnityEngine.Random.value - 0.5f);

			// move somewhere between +/-range degrees
			float rotationZ = gearZ + (rotation * direction);
			HUDGear.eulerAngles = new Vector3(0, 0, rotationZ);

			// The small gear turns against the large one by SmallGearRotationScale of the same
			// random offset.
			float smallRotationZ = smallGearZ + (rotation * -direction * SmallGearRotationScale);
			HUDSmallGear.eulerAngles = new Vector3(0, 0, smallRotationZ);
			yield return new WaitForSeconds(GearShakeUpdateRate / TimerScale);
		}
	}

    void StartQueueMonitor()
    {
        // Stopping first keeps only one monitor running, since pause-resume and game start both
        // call this.
        StopCoroutine("QueueMonitor");
        StartCoroutine("QueueMonitor");
    }

    IEnumerator QueueMonitor()
    {
		int lastTimerIndex = NumberOfTimerPieces;
		// The start delay applies only to the first run of a level; afterwards QueueTimerTime is
		// 0.
		if (QueueTimerTime > 0)
		{
			yield return new WaitForSeconds(QueueTimerTime);
			QueueTimerTime = 0;

			for (int i = 0; i < NumberOfTimerPieces; ++i)
			{
				this.timerPieces[i].SetState(UIThreeStateSprite.EState.ENormal);
			}
		}

		while (this._GameState == GameState.Playing)
		{
			if (this.TimeoutEnabled && !this.PauseTimer)
			{
				// timedout holds the state before this tick, so the forced drop fires only on the
				// tick that crosses from positive to zero or below, not on every later tick while
				// time stays non-positive.
				bool timedout = this._pieceCurrentTime <= 0;
				// Drains scaled game time but waits unscaled real time below, so TimerScale 0.5
				// makes a 36 s timer last 72 s.
				this._pieceCurrentTime -= this.TimerMonitorRate * this.TimerScale;
				if (this._pieceCurrentTime <= 0 && !timedout)
				{
					this.StopWarning();

					InputBehaviour input = InputBehaviour.Instance;
					// A piece held by the magnet is dropped first, then the front queue piece,
					// both at the current input cell.
					if (this.CurrentMagnetState == MagnetState.Moving)
					{
						MapManager.Instance.CommitPiece(input.GetCurrentX(), input.GetCurrentY(), this.CurrentMagnetPiece, DropType.Magnet, true, true);
					}

					MapManager.Instance.CommitPiece(input.GetCurrentX(), input.GetCurrentY(), this.ConsumeNextDropPiece(), DropType.User, true, true);
				}
				else if (!this.IsWarningActive && this._pieceCurrentTime <= this.TimeoutStart && !timedout)
				{
					this.StartWarning();
				}

				// Number of timer pieces to show, rounded up. Example: 10.5 s left of 36 s with 36
				// pieces gives 11, so indices 0 to 10 stay and the rest hide. The loops only
				// change pieces between the old and new counts, and stop at 0 when time goes
				// negative.
				int timerIndex = Mathf.CeilToInt(this._pieceCurrentTime / this._pieceTimeout * NumberOfTimerPieces);
				while (timerIndex > lastTimerIndex && lastTimerIndex < NumberOfTimerPieces)
				{
					this.timerPieces[lastTimerIndex++].hidden = false;
				}
				while (timerIndex < lastTimerIndex && lastTimerIndex > 0)
				{
					this.timerPieces[--lastTimerIndex].hidden = true;
				}
			}
			yield return new WaitForSeconds(this.TimerMonitorRate);
		}
    }

	public void FlashClockBox()
	{
		this.StartCoroutine(DoFlashClockBox());
	}

	IEnumerator DoFlashClockBox()
	{
		this.ParClockBox.highlighted = true;
		yield return new WaitForSeconds(0.2f);
		this.ParClockBox.highlighted = false;
	}

	public void SetTimeExpired()
	{
		this.ParClockBox.highlighted = true;
	}
		
	private enum EButtonSize
	{
		Large,
		Medium,
	}

	private void OnPauseButton(UIButton sender)
	{
		GameUtility.BroadcastMessage(OnRequestPauseEventHandler.EventName, new OnRequestPauseEventHandler(this.gameObject, true, MapManager.Instance.Data.LevelNumber));
		AudioManager.Instance.StopEffect();
		AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
	}

	/// <summary>
	/// Places every HUD element from the inspector positions. Timer pieces hidden by the countdown
	/// are skipped.
	/// </summary>
	private void SetHUDPositions()
	{
		if (null != this.HUDLayout)
		{
			this.HUDBelt.localPosition = this.HUDBeltPosition;
			this.HUDSmallGear.localPosition = this.HUDSmallGearPosition;
			this.HUDBorder.localPosition = this.HUDBorderPosition;
			this.HUDPieceBox.localPosition = this.QueuePieceBoxPosition;

			this.HUDGear.localPosition = this.QueueBasePosition;

			this.ParClockBox.localPosition = this.ParClockPosition;
			this._scoreFaceNormal.localPosition = this.ScoreFacePosition;

			this.prizeBadge.localPosition = this.PrizeBadgePosition;

			_HUDQueueButtons[0].localPosition = Piece1Position;
			_HUDQueueButtons[1].localPosition = Piece2Position;
			_HUDQueueButtons[2].localPosition = Piece3Position;
			_HUDQueueButtons[0].localScale = this.LargeScale;
			_HUDQueueButtons[1].localScale = _HUDQueueButtons[0].localScale;
			_HUDQueueButtons[2].localScale = _HUDQueueButtons[0].localScale;

			this.timerShine.localPosition = this.timerShinePosition;
		}

		if (null != this.timerLayout)
		{
			for (int i = 0; i < this.NumberOfTimerPieces; ++i)
			{
				if (!this.timerPieces[i].hidden)
				{
					this.timerPieces[i].localPosition = this.timerPiecePositions[this.NumberOfTimerPieces - i - 1] + this.timerPieceBasePosition;
				}
			}
		}

		if (null != this.pauseButton)
		{
			this.pauseButton.localPosition = this.PauseButtonPosition;
		}
	}
	
	/// <summary>
	/// Returns the normal and highlighted button sprite names, built from the lowercase shape
	/// prefix. Shapes not listed get null.
	/// </summary>
	private string[] GetButtonImageByType(EPieces piece)
	{
		string normal = "-large.png";
		string highlight = "-largeHighlight.png";

		switch (piece)
		{
			case EPieces.I:
			{
				return new string[] { "i" + normal, "i" + highlight };
			}
			case EPieces.I2:
			{
				return new string[] { "i2" + normal, "i2" + highlight };
			}
			case EPieces.L:
			{
				return new string[] { "l" + normal, "l" + highlight };
			}
			case EPieces.L2:
			{
				return new string[] { "l2" + normal, "l2" + highlight };
			}
			case EPieces.O:
			{
				return new string[] { "o" + normal, "o" + highlight };
			}
			case EPieces.T:
			{
				return new string[] { "t" + normal, "t" + highlight };
			}
			case EPieces.T2:
			{
				return new string[] { "t2" + normal, "t2" + highlight };
			}
			case EPieces.T3:
			{
				return new string[] { "t3" + normal, "t3" + highlight };
			}
			case EPieces.T4:
			{
				return new string[] { "t4" + normal, "t4" + highlight };
			}
			case EPieces.Z:
			{
				return new string[] { "z" + normal, "z" + highlight };
			}
			case EPieces.Z2:
			{
				return new string[] { "z2" + normal, "z2" + highlight };
			}
		}
		return null;
	}

	/// <summary>
	/// Replaces any regular or EM shadow with a regular shadow of the queue's front piece. It is
	/// placed ShadowOffset above the highest free layer at the input cell and fades in over
	/// ShadowCreateTime.
	/// </summary>
	private void CreateShadow()
	{
		if (null != this._shadowPiece)
		{
			this._shadowDeformer.Kill(this.ShadowDieTime);
			this._shadowPiece = null;
			this._shadowDeformer = null;
		}

		if (null != this._emPiece)
		{
			this._emDeformer.Kill(this.ShadowDieTime);
			this._emPiece = null;
			this._emDeformer = null;
		}

	    EPieces nextPiece = PeekNextPiece();
		switch (nextPiece)
		{
			case EPieces.I:
			{
				this._shadowPiece = Instantiate(this.IShadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.I2:
			{
				this._shadowPiece = Instantiate(this.I2Shadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.L:
			{
				this._shadowPiece = Instantiate(this.LShadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.L2:
			{
				this._shadowPiece = Instantiate(this.L2Shadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.O:
			{
				this._shadowPiece = Instantiate(this.OShadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.T:
			{
				this._shadowPiece = Instantiate(this.TShadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.T2:
			{
				this._shadowPiece = Instantiate(this.T2Shadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.T3:
			{
				this._shadowPiece = Instantiate(this.T3Shadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.T4:
			{
                this._shadowPiece = Instantiate(this.T4Shadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.Z:
			{
				this._shadowPiece = Instantiate(this.ZShadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			case EPieces.Z2:
			{
				this._shadowPiece = Instantiate(this.Z2Shadow, Vector3.zero, Quaternion.identity) as GameObject;
				break;
			}
			default:
			{
				Debug.Log("Unknown piece detected for shadow: " + nextPiece.ToString("G"));
				break;
			}
		}

		// The "Level" tag lets game reset and game over find this shadow and hide its renderer.
		this._shadowPiece.tag = "Level";
		this._shadowPiece.transform.parent = this.transform;
			
		InputBehaviour input = InputBehaviour.Instance;
		int posX = input.GetCurrentX();
		int posY = input.GetCurrentY();

		float highestLayer = (float)MapManager.Instance.GetHighestLayerForNewPiece(this.PeekNextPiece(), posX, posY);
		highestLayer += this.ShadowOffset;

		this._shadowDeformer = this._shadowPiece.AddComponent<ShadedSphereDeformer>();
		this._shadowDeformer.SetObjectPosition(posX, posY, highestLayer);
		this._shadowDeformer.BringToLife(this.ShadowCreateTime, 1f);
	}

	/// <summary>
	/// Swaps in the EM shadow for a grabbed piece, one full layer above the landing height. The
	/// height uses PeekNextPiece, which matches nextPiece because DoEMGrab only grabs the shape at
	/// the queue's front.
	/// </summary>
	private void CreateEMShadow(EPieces nextPiece)
	{
		if (null != this._shadowPiece)
		{
			this._shadowDeformer.Kill(this.EMCreateTime);
			this._shadowPiece = null;
			this._shadowDeformer = null;
		}

		if (null != this._emPiece)
		{
			this._emDeformer.Kill(this.EMDieTime);
			this._emPiece = null;
			this._emDeformer = null;
		}
		
		switch (nextPiece)
		{
		case EPieces.I:
		{
			this._emPiece = Instantiate(this.IShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.I2:
		{
			this._emPiece = Instantiate(this.I2ShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.L:
		{
			this._emPiece = Instantiate(this.LShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.L2:
		{
			this._emPiece = Instantiate(this.L2ShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.O:
		{
			this._emPiece = Instantiate(this.OShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.T:
		{
			this._emPiece = Instantiate(this.TShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.T2:
		{
			this._emPiece = Instantiate(this.T2ShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.T3:
		{
			this._emPiece = Instantiate(this.T3ShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.T4:
		{
			this._emPiece = Instantiate(this.T4ShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.Z:
		{
			this._emPiece = Instantiate(this.ZShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		case EPieces.Z2:
		{
			this._emPiece = Instantiate(this.Z2ShadowEM, Vector3.zero, Quaternion.identity) as GameObject;
			break;
		}
		default:
		{
			Debug.Log("Unknown em piece detected for shadow: " + nextPiece.ToString("G"));
			break;
		}
		}
		
		this._emPiece.tag = "Level";
		this._emPiece.transform.parent = this.transform;
		
		InputBehaviour input = InputBehaviour.Instance;
		int posX = input.GetCurrentX();
		int posY = input.GetCurrentY();
		
		float highestLayer = (float)MapManager.Instance.GetHighestLayerForNewPiece(this.PeekNextPiece(), posX, posY);
		
		this._emDeformer = this._emPiece.AddComponent<ShadedSphereDeformer>();
		this._emDeformer.SetObjectPosition(posX, posY, highestLayer + 1);
		this._emDeformer.BlendToAlpha(this.EMCreateTime, this.EMDefaultAlpha);
	}

	public void RecomputeProbabilities()
	{
		int totalProbabilities = this._IShapeProbability + 
									this._I2ShapeProbability +
									this._LShapeProbability + 
									this._L2ShapeProbability + 
									this._T2ShapeProbability + 
									this._T3ShapeProbability + 
									this._OShapeProbability + 
									this._ZShapeProbability +
									this._Z2ShapeProbability;

		EPieces[] probabilities = new EPieces[totalProbabilities];
		
		int index = 0;

		for (int i = 0; i < this._IShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.I;
			NumberOfPieceTypes += this._IShapeProbability;
		}

		for (int i = 0; i < this._I2ShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.I2;
			NumberOfPieceTypes += this._I2ShapeProbability;
		}
		
		for (int i = 0; i < this._LShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.L;
			NumberOfPieceTypes += this._LShapeProbability;
		}

		for (int i = 0; i < this._L2ShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.L2;
			NumberOfPieceTypes += this._L2ShapeProbability;
		}

		for (int i = 0; i < this._T2ShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.T2;
			NumberOfPieceTypes += this._T2ShapeProbability;
		}

		for (int i = 0; i < this._T3ShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.T3;
			NumberOfPieceTypes += this._T3ShapeProbability;
		}
		
		for (int i = 0; i < this._OShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.O;
			NumberOfPieceTypes += this._OShapeProbability;
		}
		
		for (int i = 0; i < this._ZShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.Z;
			NumberOfPieceTypes += this._ZShapeProbability;
		}
		
		for (int i = 0; i < this._Z2ShapeProbability; ++i)
		{
			probabilities[index++] = EPieces.Z2;
			NumberOfPieceTypes += this._Z2ShapeProbability;
		}
		this.Probabilities = probabilities;
	}
	
	public EPieces GetRandomPiece()
	{
		int randomPiece = 0;
		int maxPiece = this.Probabilities.Length;

		// The outer loop redraws a repeat of the previous piece 75% of the time. The inner loop
		// rerolls outright once the same piece has come up twice in a row, unless the table holds
		// only one shape.
		do
		{
			do
			{
				randomPiece = UnityEngine.Random.Range(0, maxPiece);
				// Any shape other than the last one resets the run count, so only a repeat carries
				// lastResultCount forward.
				if (this.Probabilities[randomPiece] != this.lastResult)
				{
					this.lastResultCount = 0;
				}
			} while (this.Probabilities[0] != this.Probabilities[maxPiece - 1] && this.lastResultCount >= 2);
		} while (this.lastResultCount > 0 && UnityEngine.Random.value > 0.25f);
		this.lastResultCount += 1;
		this.lastResult = this.Probabilities[randomPiece];

		return this.Probabilities[randomPiece];
	}

	/// <summary>
	/// Snaps each button one slot back before animating. The old second button, now at index 0,
	/// starts at angle 0 where slot 2 sat; the new last button starts at 3pi/2 and slides up to
	/// 7pi/4.
	/// </summary>
	private void StartGearRotation()
	{
		this.StopCoroutine("DoGearRotation");
		
		this.IsRotating = true;

		Vector3 piece1Start = new Vector3(GearRadius * Mathf.Cos(Piece1Angle-RotationOffset), -GearRadius * Mathf.Sin(Piece1Angle-RotationOffset), PieceDepth) + QueueBasePosition2;
		Vector3 piece2Start = new Vector3(GearRadius * Mathf.Cos(Piece2Angle-RotationOffset), -GearRadius * Mathf.Sin(Piece2Angle-RotationOffset), PieceDepth) + QueueBasePosition2;
		Vector3 piece3Start = new Vector3(GearRadius * Mathf.Cos(Piece3Angle-RotationOffset), -GearRadius * Mathf.Sin(Piece3Angle-RotationOffset), PieceDepth) + QueueBasePosition2;

		this._HUDQueueButtons[0].localPosition = piece1Start;
		this._HUDQueueButtons[1].localPosition = piece2Start;
		this._HUDQueueButtons[2].localPosition = piece3Start;
		
		this.StartCoroutine("DoGearRotation");
	}
	
	IEnumerator DoGearRotation()
    {
		// Blend step per update. With defaults it is 0.0667, so the loop runs about 15 times, and
		// the gear turns by RotationOffset in degrees, 45 degrees clockwise in total.
		float rotateRate = (1.0f / RotationTime) * RotationUpdateRate;
		float currentBlend = 0;
        float gearEuler = HUDGear.eulerAngles.z;
        float startEuler = gearEuler;
		float endEuler = startEuler - ((180.0f / Mathf.PI) * RotationOffset);
		while (currentBlend <= 1.0f)
		{
			float thisRotationOffset = Mathf.Lerp(RotationOffset, 0, currentBlend);
			currentBlend += rotateRate;
			Vector3 piece1Current = new Vector3(GearRadius * Mathf.Cos(Piece1Angle-thisRotationOffset), -GearRadius * Mathf.Sin(Piece1Angle-thisRotationOffset), PieceDepth) + QueueBasePosition2;
			Vector3 piece2Current = new Vector3(GearRadius * Mathf.Cos(Piece2Angle-thisRotationOffset), -GearRadius * Mathf.Sin(Piece2Angle-thisRotationOffset), PieceDepth) + QueueBasePosition2;
			Vector3 piece3Current = new Vector3(GearRadius * Mathf.Cos(Piece3Angle-thisRotationOffset), -GearRadius * Mathf.Sin(Piece3Angle-thisRotationOffset), PieceDepth) + QueueBasePosition2;

			this._HUDQueueButtons[0].localPosition = piece1Current;
			this._HUDQueueButtons[1].localPosition = piece2Current;
			this._HUDQueueButtons[2].localPosition = piece3Current;

            float thisEuler = Mathf.Lerp(startEuler, endEuler, currentBlend);
            HUDGear.eulerAngles = new Vector3(0, 0, thisEuler);
            HUDSmallGear.eulerAngles += SmallGearRotationSpeed;

			yield return new WaitForSeconds(RotationUpdateRate);
		}
		
		// The highlight and the exact end angle are set only after the loop, which removes any
		// leftover from the stepped Lerp.
		_HUDQueueButtons[0].highlighted = true;
		this.HUDGear.eulerAngles = new Vector3(0, 0, endEuler);
	}

	/// <summary>
	/// While the magnet drags a piece, its EM shadow stays up; the regular shadow comes back on
	/// commit in OnInputCommitEvent.
	/// </summary>
	public EPieces ConsumeNextDropPiece()
	{
		EPieces result = ConsumeNextQueuePiece();

		if (CurrentMagnetState != MagnetState.Moving)
		{
			CreateShadow();
		}

		return result;
	}

	/// <summary>
	/// Draws the replacement first, then shifts the buttons and the queue in step: the front button
	/// is removed, the others move forward, and a new button for the drawn piece goes at the back
	/// before the rotation places all three.
	/// </summary>
	public EPieces ConsumeNextQueuePiece()
	{
		EPieces newPiece = GetRandomPiece();

		atlasManager.HUD.removeElement(_HUDQueueButtons[0]);
		for (int i = 0; i < _HUDQueueSize - 1; ++i)
		{
			_HUDQueueButtons[i] = _HUDQueueButtons[i + 1];
		}
		string[] buttonImage = GetButtonImageByType(newPiece);
		_HUDQueueButtons[_HUDQueueSize - 1] = UIHighlightableSprite.create(atlasManager.HUD, buttonImage[0], buttonImage[1]);
		_HUDQueueButtons[_HUDQueueSize - 1].centerize();

		this.StartGearRotation();
		
		EPieces consume = NextPieces.Dequeue();
		NextPieces.Enqueue(newPiece);

		return consume;
	}
	
	public EPieces PeekNextPiece()
	{
		return NextPieces.Peek();
	}

	/// <summary>
	/// Called with the placed root piece and its combo group. A null group means the drop made no
	/// combo, and for user drops that costs a timer stage.
	/// </summary>
	public void HandleCombo(GameObject root, List<GameObject> comboPieces, DropType dropType)
	{
		PieceBehaviour rootBehaviour = (PieceBehaviour)root.GetComponent(typeof(PieceBehaviour));
		MapPoint position = rootBehaviour.Position;
		int comboX = position.X;
		int comboY = position.Y;
		int comboZ = position.Z;
		
		GameUtility.BroadcastMessage(OnPlacedPieceEventHandler.EventName, new OnPlacedPieceEventHandler(root));

        if (dropType == DropType.User)
        {
            NumberOfMoves++;
        }
        
		if (null != comboPieces)
		{
			Sfx comboSfx = Sfx.BlockComboSmall;
			int pieceCount = comboPieces.Count;
			if (pieceCount >= LargeComboPieces)
			{
				comboSfx = Sfx.BlockComboLarge;
			}
			else if (pieceCount >= MediumComboPieces)
			{
				comboSfx = Sfx.BlockComboMedium;
			}

			AudioManager.Instance.PlaySfx(comboSfx);

			if (dropType == DropType.Gravity)
			{
				AchievementManager.Instance.ReportAchievement("grp.Achievement_GravityCombo", 100f);
			}
			else if (dropType == DropType.User)
			{
				AudioManager.Instance.PlaySfx(Sfx.BlockDrop1);

                MapPoint point = root.GetComponent<PieceBehaviour>().Position;
                ExplosionManager.Instance.StartExplosion(point.X, point.Y, point.Z);
			}

			int numScoringPieces = 0;
			// Dying pieces are not killed again but still count, and only Rust pieces are left out
			// of the score.
			foreach(GameObject piece in comboPieces)
			{
				PieceBehaviour behaviour = (PieceBehaviour)piece.GetComponent(typeof(PieceBehaviour));
				if (!behaviour.IsDying)
				{
					piece.GetComponent<MaterialBehaviour>().SetComboMaterial();
					behaviour.Kill(this.CleanupDelay, dropType);
				}
				// record score
				if (behaviour.Shape != EPieces.Rust)
				{
					++numScoringPieces;
				}
			}
			// Counts combos made with under 7 s left, up to 10, and reports progress as count ×
			// 10, reaching 100 on the tenth.
			if (this._pieceCurrentTime < 7.0f && GlobalsManager.Instance.NickOfTimeCount < 10)
			{
				GlobalsManager.Instance.NickOfTimeCount++;
				AchievementManager.Instance.ReportAchievement("grp.Achievement_Nick", GlobalsManager.Instance.NickOfTimeCount * 10f);
			}

			ScoreManager scoreMgr = ScoreManager.Instance;
			if (scoreMgr.IsComboRewardActive && dropType == DropType.User)
			{
				MapPoint mapPoint = new MapPoint(comboX, comboY, comboZ);
				GameUtility.BroadcastMessage(OnRequestPowerupEventHandler.EventName, new OnRequestPowerupEventHandler(this.gameObject, EPickups.RustBomb, mapPoint));
			}
            GameUtility.BroadcastMessage(OnAwardScoreEventHandler.EventName, new OnAwardScoreEventHandler(this.gameObject, numScoringPieces, dropType, new Vector3(comboX, comboY, comboZ)));
            if (dropType == DropType.User)
            {
                AwardPieceDropTime(numScoringPieces);
            }
		}
		else if (dropType == DropType.User)	// if user pieces is 0
		{
			AudioManager.Instance.PlaySfx(Sfx.BadBlockDrop1);

			// Computed before the increment. With 3 stages and stage 0 lost it is 2, so
			// DoLooseStage blinks and hides timerStages[2] and up.
			int stageIndex = this.NumberOfTimerStages - this.timerCurrentStage - 1;
			this.timerCurrentStage++;
			// Losing the last stage ends the level as a failure instead of refilling the timer.
			if (this.timerCurrentStage >= this.NumberOfTimerStages)
			{
				MapManager.Instance.StartEndGame(false);
			} 
			else 
			{
				GameUtility.BroadcastMessage(OnTimerStageLostEventHandler.EventName, new OnTimerStageLostEventHandler(this.gameObject));
				GameUtility.BroadcastMessage(OnImperfectGameEventHandler.EventName, new OnImperfectGameEventHandler(this.gameObject));
				ResetPieceDropTime();

				StartCoroutine(this.DoLooseStage(stageIndex));
			}
		}
	}

	/// <summary>
	/// Freezes QueueMonitor's countdown while stage-loss feedback plays. Pieces under the new cap
	/// go back to normal; the pieces above it and the lost stage sprites blink red
	/// TimerStagesCycles times and end hidden. With defaults this is 2 cycles of 0.5 s, not scaled
	/// by TimerScale.
	/// </summary>
	IEnumerator DoLooseStage(int stageIndex)
	{
		this.PauseTimer = true;
		float timePerPiece = this._pieceTimeout / NumberOfTimerPieces;
		float maxTimeForTier = this.timerPiecesByStage[timerCurrentStage] * timePerPiece;
		// Works out to the stage's piece count, timerPiecesByStage[timerCurrentStage], rounded
		// down.
		int timerIndex = Mathf.FloorToInt(maxTimeForTier / _pieceTimeout * NumberOfTimerPieces);
		for (int i = 0; i < timerIndex; ++i)
		{
			this.timerPieces[i].SetState(UIThreeStateSprite.EState.ENormal);
		}

		int count = this.TimerStagesCycles;
		while (count-- > 0)
		{
			for (int i = stageIndex; i < NumberOfTimerStages; ++i)
			{
				this.timerStages[i].visible = true;
			}
			for (int i = timerIndex; i < NumberOfTimerPieces; ++i)
			{
				this.timerPieces[i].visible = true;
				this.timerPieces[i].SetState(UIThreeStateSprite.EState.ELightedRed);
			}
			yield return new WaitForSeconds(this.TimerStagesBlinkOnTime);
			for (int i = stageIndex; i < NumberOfTimerStages; ++i)
			{
				this.timerStages[i].visible = false;
			}
			for (int i = timerIndex; i < NumberOfTimerPieces; ++i)
			{
				this.timerPieces[i].visible = false;
			}
			yield return new WaitForSeconds(this.TimerStagesBlinkOffTime);
		}
		this.PauseTimer = false;
	}

	/// <summary>
	/// Same scoring rule as combos, with a near-instant kill and no timer bonus.
	/// </summary>
	public void HandleExplosion(MapPoint root, List<GameObject> explosionPieces)
	{
		int numScoringPieces = 0;
		foreach (GameObject piece in explosionPieces)
		{
			PieceBehaviour behaviour = (PieceBehaviour)piece.GetComponent(typeof(PieceBehaviour));
			if (!behaviour.IsDying)
			{
				behaviour.IsExploding = true;
				behaviour.Kill(0.01f, DropType.Explosion);
			}
			// record score
			if (behaviour.Shape != EPieces.Rust)
			{
				++numScoringPieces;
			}
		}

		GameUtility.BroadcastMessage(OnAwardScoreEventHandler.EventName, new OnAwardScoreEventHandler(this.gameObject, numScoringPieces, DropType.Explosion, Vector3.zero));
	}

	private IEnumerator DoSlideUIElements()
	{
		Vector3 current = Vector3.zero;
		Vector3 velocity = Vector3.zero;

		ScoreManager scoreManager = ScoreManager.Instance;

		// Moves the HUD by each step's SmoothDamp delta toward OffscreenUIPosition, taken from a
		// start of zero. The pause button moves the opposite way. The loop stops within 0.1 units
		// of the target or once DestroyUIElements nulls HUDLayout.
		while ((this.OffscreenUIPosition - current).magnitude > 0.1f && null != HUDLayout)
		{
			Vector3 delta = Vector3.SmoothDamp(current, OffscreenUIPosition, ref velocity, this.UISlideVelocity) - current;

			this.HUDLayout.localPosition += delta;
			this.pauseButton.localPosition += delta * -1f;

			for (int i = 0; i < _HUDQueueSize; ++i)
			{
				UIHighlightableSprite queueSprite = _HUDQueueButtons[i];
				queueSprite.localPosition += delta;
			}
		
			scoreManager.ScoreText.localPosition += delta;
			scoreManager.TimeText.localPosition += delta;

			current += delta;
			yield return new WaitForFixedUpdate();
		}
	}

	/// <summary>
	/// The timer sprites are removed at once; the rest of the HUD slides off and stays until
	/// DestroyUIElements.
	/// </summary>
	private void RemoveUIElements()
	{
		if (null != this.timerLayout)
		{
			this.timerLayout.removeChildren(true);
			this.timerLayout = null;
		}

		this.StartCoroutine("DoSlideUIElements");
	}

	/// <summary>
	/// Stops the slide first so it cannot touch elements removed below.
	/// </summary>
	private void DestroyUIElements()
	{
		this.StopCoroutine("DoSlideUIElements");

		if (null != this.HUDLayout)
		{
			this.HUDLayout.removeChildren(true);
			this.HUDLayout = null;
		}

		if (null != pauseButton)
		{
			this.atlasManager.HUD.removeElement(this.pauseButton);
			this.pauseButton = null;
		}

		if (null != this.timerLayout)
		{
			this.timerLayout.removeChildren(true);
			this.timerLayout = null;
		}
		for (int i = 0; i < this._HUDQueueSize; ++i)
		{
			this.atlasManager.HUD.removeElement(this._HUDQueueButtons[i]);
		}
	}

	private void OnInputRotateEvent(OnInputRotateEventHandler eventArgs)
	{
		if (null != this._shadowDeformer)
		{
			int x = eventArgs.positionX;
			int y = eventArgs.positionY;
			
			float highestLayerZ = (float)MapManager.Instance.GetHighestLayerForNewPiece(this.PeekNextPiece(), x, y);
			highestLayerZ += this.ShadowOffset;
			
			this._shadowDeformer.SetObjectPosition(x, y, highestLayerZ);
		}
		else if (null != this._emDeformer)
		{
			int x = eventArgs.positionX;
			int y = eventArgs.positionY;
			
			float highestLayerZ = (float)MapManager.Instance.GetHighestLayerForNewPiece(this.PeekNextPiece(), x, y);
			highestLayerZ += 1;
			// The EM shadow's height is capped at its deformer's Extents.z. The sound plays
			// whenever the computed height falls below that value, and not when it is clamped.
			highestLayerZ = Mathf.Min(highestLayerZ, this._emDeformer.Extents.z);
			if (this._emDeformer.Extents.z != highestLayerZ)
			{
				AudioManager.Instance.PlaySfx(Sfx.BadBlockDrop6);
			}

			this._emDeformer.SetObjectPosition(x, y, highestLayerZ);
		}
	}

	private void OnInputCommitEvent(OnInputCommitEventHandler eventArgs)
	{
		if (this._GameState == GameState.Playing)
		{
			// Committing ends a magnet drag and brings back the regular shadow for the new front
			// piece.
			if (this.CurrentMagnetState == MagnetState.Moving)
			{
				this.CurrentMagnetState = MagnetState.Inactive;
				this.magnetPiece = EPieces.None;

				this.CreateShadow();
			}
			
			if (this.IsWarningActive)
			{
				this.StopWarning();
			}
		}
	}
	
	private void OnGameEndingEvent(OnGameEndingEventHandler eventArgs)
	{
		// Also stops QueueMonitor and any warning. The timer is refilled and timeout disabled so
		// no forced drop fires while the game ends.
		this.StopAllCoroutines();
		UI.Instance.StopAllCoroutines();
		this.RemoveUIElements();
		this._pieceCurrentTime = this._pieceTimeout;
		this.TimeoutEnabled = false;
	}

	private void OnGameResetEvent(OnGameResetEventHandler eventArgs)
	{
        this.StopAllCoroutines();

		this.NextPieces.Clear();
		this.DestroyUIElements();

		// Hides every "Level"-tagged renderer, shadows created here included, without destroying
		// them.
		GameObject[] pieces = GameObject.FindGameObjectsWithTag("Level");
		foreach (GameObject piece in pieces)
		{
			piece.renderer.enabled = false;
		}
		this._GameState = GameState.Ending;
	}

	private void OnGameOverEvent(OnGameOverHandler eventArgs)
	{
		this.StopAllCoroutines();

		this.NextPieces.Clear();
		this.DestroyUIElements();
		
		GameObject[] pieces = GameObject.FindGameObjectsWithTag("Level");
		foreach (GameObject piece in pieces)
		{
			piece.renderer.enabled = false;
		}
		this._GameState = GameState.Ending;
	}
	
	private void OnGameOverStartEvent(OnGameOverStartEventHandler eventArgs)
	{
		AudioManager.Instance.StopEffect();
		
		if (null != this._shadowPiece)
		{
			this._shadowDeformer.Kill(this.ShadowDieTime);
			this._shadowPiece = null;
			this._shadowDeformer = null;
		}

		if (null != this._emPiece)
		{
			this._emDeformer.Kill(this.ShadowDieTime);
			this._emPiece = null;
			this._emDeformer = null;
		}
	}

	private void OnGameStartEvent(OnGameStartHandler eventArgs)
	{
		// QueueMonitor only runs while the state is Playing, so the state must be set before it
		// starts.
		this._GameState = GameState.Playing;
		this.StartQueueMonitor();
		GameUtility.BroadcastMessage(OnLoadTutorialEventHandler.EventName, new OnLoadTutorialEventHandler(this.gameObject, this.LevelTutorial));
	}

	public bool DoEMGrab(PieceBehaviour piece)
	{
		EPieces nextPiece = PeekNextPiece();
		// Only a piece matching the queue's front shape can be grabbed, and only while no other is
		// held; Rust pieces are never grabbed. The grabbed piece is killed at once, and the EM
		// shadow stands in for it.
		if (piece.Shape == nextPiece && MagnetState.Inactive == this.CurrentMagnetState)
		{
			if (piece.Shape != EPieces.Rust)
			{
				AchievementManager.Instance.ReportAchievement("grp.Achievement_01", 100f);
				this.CurrentMagnetState = MagnetState.Moving;
				this.magnetPiece = piece.Shape;

				piece.Kill(0f, DropType.None);
				this.CreateEMShadow(this.magnetPiece);
        
				return true;
			}
		}
		return false;
	}

	private void OnRequestPauseEvent(OnRequestPauseEventHandler eventArgs)
	{
		// Resuming restarts QueueMonitor, because its loop exits when the state leaves Playing.
		// Repeated requests for the current state change nothing.
		if (IsPausing && !eventArgs.Pause)
		{
			this._GameState = GameState.Playing;
			this.StartQueueMonitor();
			this.pauseButton.hidden = false;
		}
		else if (!IsPausing && eventArgs.Pause)
		{
			this._GameState = GameState.Pausing;
			this.pauseButton.hidden = true;
		}
	}
}
