/*
 * Singleton that turns axis, key and touch input into sphere rotation, piece drops and
 * extension-magnet actions. SetInputState runs one polling coroutine at a time: the menu loop
 * feeds the swipe and UI toolkit filters, and the gameplay loop feeds the UI toolkit filter, then
 * the tap filter, then either the smooth scroller or the axis and key checks. Tap and scroller
 * events call DoEMPiece, DoCommitEvent, DoEMCommitEvent and DoRotate. RotatePlayer keeps an
 * integer grid position plus a fractional scroll offset and broadcasts both. After a scroll ends,
 * RunSnapBack eases the offset back to zero. Short coroutines toggle flags to limit how often
 * moves and commits can repeat.
 */
using UnityEngine;
using System.Collections;

public class InputBehaviour : MonoBehaviour 
{
    public InputModes InitialMode;
    /// <summary>
    /// Changed only through SetInputState, which compares against it to decide whether to restart
    /// the loops.
    /// </summary>
    private InputModes inputMode;

	/// <summary>
	/// CanMoveInput and CanMoveRepeat are cleared together in StartBaseInputDelay and set together
	/// in DoMoveInputDelay. CanCommit is the same kind of gate for commits.
	/// </summary>
	private bool CanMoveInput = true;
	private bool CanMoveRepeat;
	private bool CanCommit = true;
	private bool CommitButtonPressed;

	// decouple input from movement
    public int MoveDirection = 1;
    public float InputRate = 1f / 15f;
    public float InputBaseDelay = 0.5f;
    public float InputRepeatDelay = 0.2f;
    /// <summary>
    /// A touch must move further than this in one frame, in touch.deltaPosition units, before it
    /// counts as axis input in the non-touch path.
    /// </summary>
    public float MinMoveDistance = 10f;
    public KeyCode InventoryKey = KeyCode.E;
    private bool InventoryButtonPressed;
    public KeyCode MagnetKey = KeyCode.R;
    private bool EMButtonPressed;

    private Coroutine InputBaseDelayRoutine;
    private Coroutine InputRepeatDecayRoutine;

    /// <summary>
    /// Seconds the magnet has been held since the last magnet action or DoRotate call. The gameplay
    /// loop drops the piece once this passes EMAutoDropTime.
    /// </summary>
    private float EMTime = 0f;
    [HideInInspector] public bool EnableEMAutoDrop = true;
    public float EMAutoDropTime = 0.5f;

    public bool UseDebug;
    public Levels.EPieces DebugPiece = Levels.EPieces.NumElements;

	private Vector2? lastMousePosition;
	public SwipeFilter Swipe;
	public TapFilter Tap;
	public UIToolkitFilter UIToolkitTap;
    public SmoothScrollFilter SmoothScroller;

	public static InputBehaviour Instance { get; private set; }

    // for achievements
    private bool CounterSpin = false;

    // handling levels with restricted movement
    private bool hitSphere = false;

    private float inputTime;

	private bool IsAbleToMove {
		get {
			return CanMoveInput || CanMoveRepeat;
		}
	}

    public bool IsSnappingBack { get; private set; }

	private void Awake()
	{
		// A second instance destroys its own GameObject, so only the first stays registered.
		if (Instance != null && Instance != this) {
			Debug.LogWarning("Attempting to create InputBehaviour when an instance already exists!");
			Destroy(gameObject);
			return;
		}
		
		if (Instance == null) {
			Instance = this;
		}
	}

	private void Start()
	{
		GameUtility.SubscribeToMessages(this.gameObject);

        SetInputState(InitialMode);
		
		// set rotate variables
		int limit = Mathf.FloorToInt(GlobalsManager.Instance.UnitsPerAxis / 2f);
		currentHorizPosition = limit;
		currentVertPosition = limit;
        deltaScrollPosition = Vector2.zero;
		
        SubscribeInputEvents();

        // wire up event handlers for smooth scroller
        SmoothScroller.RotateMomentum += new OnRotateMomentumEventHandler(DoRotateOnMomentum);
        SmoothScroller.RotationFinished += new OnRotationFinishedEventHandler(DoSnapBack);
	}

    protected void OnDestroy()
    {
		if (Instance == this)
		{
			Instance = null;
			GameUtility.UnsubscribeFromMessages(this.gameObject);
        }
    }

	private void StartBaseInputDelay()
	{
		// Clears both flags. The short repeat delay applies only when the previous delay finished
		// since the gameplay loop last cleared CanMoveRepeat; otherwise the longer base delay
		// applies.
		if (!CanMoveRepeat) {
			CanMoveInput = false;
			CanMoveRepeat = false;
			StartCoroutine(DoMoveInputDelay(InputBaseDelay));
		} else {
			CanMoveInput = false;
			CanMoveRepeat = false;
			StartCoroutine(DoMoveInputDelay(InputRepeatDelay));
		}
	}
	
	private IEnumerator DoMoveInputDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		CanMoveInput = true;
		CanMoveRepeat = true;
    }

	private void StartCommitInputDelay()
	{
        // Commits reuse InputBaseDelay as their cool-down.
        CanCommit = false;
		StartCoroutine(DoCommitInputDelay(InputBaseDelay));
	}
	
	private IEnumerator DoCommitInputDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		CanCommit = true;
    }

    private void DoCommitEvent(Vector2 position)
    {
        // On a double tap, a moving magnet drops its piece; otherwise a normal piece is committed
        // if the cool-down allows.
        if (GameplayManager.Instance.CurrentMagnetState == MagnetState.Moving) {
            EMTime = 0f;
            DoEMPiece(position);
        }
        else if (CanCommit) {
            CommitPiece();
        }
    }

    private void DoEMCommitEvent(Vector2 position)
    {
        if (GameplayManager.Instance.CurrentMagnetState == MagnetState.Moving) {
            EMTime = 0f;
            DoEMPiece(position);
            // CommitPiece acts only if the magnet state reads Inactive after the drop.
            CommitPiece();
        }
    }

    private void DoRotate(Vector2 offset)
    {
        EMTime = 0f;

        // if start rotation while snapping back, cancel
        if (IsSnappingBack) {
            IsSnappingBack = false;
            // Stopping by name works because RunSnapBack is started by name in DoSnapBack.
            StopCoroutine("RunSnapBack");
        }
        
        // temporary hack to compensate
        Vector2 finalOffset = new Vector2(offset.x, -offset.y);
        RotatePlayer(0, 0, finalOffset);
    }

    private void DoRotateOnMomentum()
    {
        // Momentum scrolling is not a tap, so any partly counted tap sequence is dropped.
        Tap.Reset();
    }

    private void DoSnapBack()
    {
        AudioManager.Instance.StopSphereTurn();
        // The IsSnappingBack guard keeps a second snap-back from starting while one is running.
        if (!IsSnappingBack) {
            IsSnappingBack = true;
            StartCoroutine("RunSnapBack");
        }
    }

    private Vector3 snapCurrentVelocity = Vector3.zero;
    public float SnapBackSpeed = 0.25f;
    public float SnapMaxSpeed = 200f;

    private IEnumerator RunSnapBack()
    {
        snapCurrentVelocity = Vector3.zero;
        // The loop uses the fixed time step and waits for each physics step. It ends once the
        // offset is about 0.22 or smaller (squared length 0.05), and it leaves that small
        // remainder in place rather than zeroing it.
        while (deltaScrollPosition.sqrMagnitude > 0.05f) {
            deltaScrollPosition = Vector3.SmoothDamp(deltaScrollPosition, Vector3.zero, ref snapCurrentVelocity, SnapBackSpeed, SnapMaxSpeed, Time.fixedDeltaTime);
            OnInputRotateEventHandler eventArgs = new OnInputRotateEventHandler(this.gameObject, currentHorizPosition, currentVertPosition, deltaScrollPosition);
            GameUtility.BroadcastMessage(OnInputRotateEventHandler.EventName, eventArgs);
            yield return new WaitForFixedUpdate();
        }

		IsSnappingBack = false;
		
		// HACK - re-check matching shadows once the sphere has finished snapping to a new location
		MapManager.Instance.CheckShadowMatched(currentHorizPosition, currentVertPosition);
    }

    private GenericTouch GetFirstTouch()
    {
        // Returns null when there is no touch; the filters receive that null.
        GenericTouch touch = null;
        if (Input.touchCount > 0) {
            touch = GenericTouch.fromTouch(Input.GetTouch(0));
        }
        return touch;
    }

	private IEnumerator UpdateForMenuState()
	{
		Swipe.Enabled = true;
		Tap.Enabled = false;
        UIToolkitTap.Enabled = true;
        SmoothScroller.Enabled = false;

		// Waits one frame before the loop first polls.
		yield return null;
		
		while (inputMode == InputModes.Menu || inputMode == InputModes.GameplayMenu) {
            GenericTouch touch = GetFirstTouch();
			Swipe.Update(touch, Time.deltaTime);
			UIToolkitTap.Update(touch, Time.deltaTime);
			yield return null;
		}
	}

	private IEnumerator UpdateForGameplayState()
	{
        Swipe.Enabled = false;
		Tap.Enabled = true;
        UIToolkitTap.Enabled = true;
		SmoothScroller.Enabled = true;

        // For one second after gameplay input starts, no input is read; this happens again each
        // time gameplay mode is re-entered.
        yield return new WaitForSeconds(1f);
		
		while (inputMode == InputModes.Gameplay) {

            bool UseTouchInput = GlobalsManager.Instance.UseTouchInput;
			
			int horizDir = 0;
            int vertDir = 0;
			float axisVerticalValue = Input.GetAxis("Vertical");
			float axisHorizontalValue = Input.GetAxis("Horizontal");
      
            GenericTouch touch = GetFirstTouch();
      
			bool inputHandled = false;

            // UI toolkit controls get first claim on a touch; the tap filter sees it only if no
            // toolkit instance handled it.
            inputHandled |= UIToolkitTap.Update(touch, Time.deltaTime);
			if (!inputHandled) {
				inputHandled |= Tap.Update(touch, Time.deltaTime);
			}

            // check for auto drop if the extension magnet is held too long
            if (GameplayManager.Instance.CurrentMagnetState == MagnetState.Moving) {
                // DoRotate resets EMTime, so with touch scrolling the auto drop fires after
                // EMAutoDropTime seconds without a scroll. DoEMPiece resets EMTime itself.
                EMTime += Time.deltaTime;
                if (EnableEMAutoDrop && EMTime > EMAutoDropTime) {
                    DoEMPiece(Vector2.zero);
                }
            }

            // In touch mode the scroller drives rotation through its Rotate event, not through
            // RotatePlayer calls here.
            if (UseTouchInput && !inputHandled) {
                    SmoothScroller.Update(touch, Time.deltaTime);
            }


			if (!UseTouchInput && !inputHandled && IsAbleToMove) {

                // track input, if not filtered due to swipe or single/double taps
				if (touch != null && touch.phase == TouchPhase.Moved) {
					if (touch.deltaPosition.magnitude > MinMoveDistance) {
						Vector2 deltaV = touch.deltaPosition.normalized;
						if (deltaV.y > 0.25f || deltaV.y < -0.25f) {
							axisVerticalValue = touch.deltaPosition.y;
						}
						if (deltaV.x > 0.25f || deltaV.x < -0.25f) {
							axisHorizontalValue = touch.deltaPosition.x;
						}
					}
				}

                // handle diagonal input (not normalized)
                if (axisVerticalValue != 0f && axisHorizontalValue != 0f) {
				    StartBaseInputDelay();
				    // Dividing by the absolute value turns any nonzero axis value into +1 or -1.
				    vertDir = (int)(axisVerticalValue / Mathf.Abs(axisVerticalValue));
				    horizDir = (int)(axisHorizontalValue / Mathf.Abs(axisHorizontalValue));
                }

                // vertical / horizontal input
				else if (axisVerticalValue != 0f) {
					StartBaseInputDelay();
					vertDir = (int)(axisVerticalValue / Mathf.Abs(axisVerticalValue));
				}
				else if (axisHorizontalValue != 0f) {
					StartBaseInputDelay();
					horizDir = (int)(axisHorizontalValue / Mathf.Abs(axisHorizontalValue));
				}

                
                // Runs on every frame when movement is allowed, even with zero direction, so a
                // rotate event is broadcast each time. A positive vertical axis maps to a negative
                // vertical step.
                RotatePlayer(horizDir * MoveDirection, -vertDir * MoveDirection, Vector2.zero);
			}
			
			// Cleared on every pass, so a repeat counts only if the delay ends between two passes.
			CanMoveRepeat = false;

            if(!UseTouchInput && !inputHandled && CanCommit) {

				// Checks are ordered commit, inventory, magnet, so only one fires per frame. The
				// previous-frame flags make a held key fire once.
				if (!CommitButtonPressed && Input.GetButton("Commit")) {
                    CommitPiece();
				} 
				else if (!InventoryButtonPressed && Input.GetKey(InventoryKey)) {
					GameUtility.BroadcastMessage(OnInputInventoryEventHandler.EventName, new OnInputInventoryEventHandler(this.gameObject));
				}
                else if (!EMButtonPressed && Input.GetKey(MagnetKey)) {
                    GameUtility.BroadcastMessage(OnInputMagnetEventHandler.EventName, new OnInputMagnetEventHandler(this.gameObject));
                }
			}

			// The flags are refreshed even when commits are blocked, so a key held through the
			// cool-down does not fire when it ends.
			CommitButtonPressed = Input.GetButton("Commit");
			InventoryButtonPressed = Input.GetKey(InventoryKey);
			EMButtonPressed = Input.GetKey(MagnetKey);
            
			if (inputHandled) {
				// A consumed touch also cancels any tap or scroll already in progress.
				Tap.Reset();
				SmoothScroller.Reset();
			}
			
			yield return null;
		}
    }

	/// <summary>
	/// These defaults are replaced by the middle cell in Start. The values are never wrapped here;
	/// GetCurrentX and GetCurrentY wrap them when read.
	/// </summary>
	private int currentHorizPosition = 22;
	private int currentVertPosition = 22;
    /// <summary>
    /// Fractional part of the rotation, kept between cell steps and broadcast with the grid
    /// position.
    /// </summary>
    private Vector2 deltaScrollPosition = Vector2.zero;

    // if the magnet comes in contact with another block during gameplay the rotation should be restricted towards that direction
    protected virtual void RotatePlayer(int horizDir, int vertDir, Vector2 deltaScroll)
    {
        // Each axis steps at most one cell per call, once its accumulated fraction reaches 0.5.
        // Example: 0.3 + 0.4 = 0.7 steps one cell right and leaves -0.3; 1.8 steps one cell and
        // leaves 0.8.
        Vector2 tempDelta = deltaScrollPosition + deltaScroll;

		float currentHSphereOffset = 0f;
		if (tempDelta.x >= 0.5f || tempDelta.x <= -0.5f) {
			currentHSphereOffset = Mathf.Sign(tempDelta.x);
		}
		
		float currentVSphereOffset = 0f;
		if (tempDelta.y >= 0.5f || tempDelta.y <= -0.5f) {
			currentVSphereOffset = Mathf.Sign(tempDelta.y);
		}

        tempDelta -= new Vector2(currentHSphereOffset, currentVSphereOffset);

        // The flag is set when the combined horizontal step is exactly -1. OnGameOverEvent reads
        // it for an achievement.
        if (horizDir + currentHSphereOffset == -1f) {
            CounterSpin = true;
        }
		
		int newHorizPosition = currentHorizPosition + horizDir + (int)currentHSphereOffset;
		int newVertPosition = currentVertPosition + vertDir + (int)currentVSphereOffset;


        if (GameplayManager.Instance.CurrentMagnetState == MagnetState.Moving) {
            int extents = (int)GameplayManager.Instance.EMController.Extents.z;
            // The map decides whether the magnet piece may move to the new cell. Sound and match
            // checks run only when the cell actually changes.
            if (MapManager.Instance.SlideToLocation(GameplayManager.Instance.CurrentMagnetPiece, newHorizPosition, newVertPosition, extents)) {
                hitSphere = false;
                deltaScrollPosition = tempDelta;
                if (currentHorizPosition != newHorizPosition || currentVertPosition != newVertPosition) {
                    currentHorizPosition = newHorizPosition;
                    currentVertPosition = newVertPosition;
                    AudioManager.Instance.StartEMTurn();
                    MapManager.Instance.CheckForMatchAtPosition(GameplayManager.Instance.CurrentMagnetPiece, newHorizPosition, newVertPosition);
                    MapManager.Instance.CheckNeighbourMatched(GameplayManager.Instance.CurrentMagnetPiece, newHorizPosition, newVertPosition, extents);
                }
            }
            else {
                // When the move is blocked, the grid position stays. The sound plays once per
                // contact, and the latch is cleared by the next successful move.
                SmoothScroller.Hit = true;
                if (!hitSphere) {
                    hitSphere = true;
                    AudioManager.Instance.PlaySfx(Sfx.BlockEMDragBlocked);
                }

                // A blocked step adds only SlideRollRate of roll, instead of moving a cell.
                float tempHorizDelta = currentHSphereOffset * SlideRollRate + deltaScrollPosition.x;
                float tempVertDelta = currentVSphereOffset * SlideRollRate + deltaScrollPosition.y;

                // cap roll in the direction on contact to + or - 0.25 of full roll
                // not exceeding max roll
                // allows for sliding along blockers
                if (tempHorizDelta > SlideMaxRoll || tempHorizDelta < -SlideMaxRoll) {
                    // Roll past SlideMaxRoll snaps back to SlideMinRoll in the same direction.
                    // Example: 0.72 + 0.05 = 0.77, which is above 0.75 and becomes 0.5.
                    tempHorizDelta = (Mathf.Sign(tempHorizDelta) * SlideMinRoll);
                }

                if (tempVertDelta > SlideMaxRoll || tempVertDelta < -SlideMaxRoll) {
                    tempVertDelta = (Mathf.Sign(tempVertDelta) * SlideMinRoll);
                }

                deltaScrollPosition = new Vector2(tempHorizDelta, tempVertDelta);
            }
        }
        else {
            // Without the magnet, movement is never blocked. The next piece's match preview
            // updates when the cell changes.
            if (currentHorizPosition != newHorizPosition || currentVertPosition != newVertPosition) {
                AudioManager.Instance.StartSphereTurn();
                MapManager.Instance.CheckForMatchAtPosition(GameplayManager.Instance.PeekNextPiece(), newHorizPosition, newVertPosition);
            }
            hitSphere = false;
            deltaScrollPosition = tempDelta;
            currentHorizPosition = newHorizPosition;
            currentVertPosition = newVertPosition;
        }

        inputTime = Time.realtimeSinceStartup;
        // Broadcast after every call, whether or not anything moved.
        OnInputRotateEventHandler eventArgs = new OnInputRotateEventHandler(this.gameObject, currentHorizPosition, currentVertPosition, deltaScrollPosition);   
		GameUtility.BroadcastMessage(OnInputRotateEventHandler.EventName, eventArgs);
    }

    public float SlideRollRate = 0.05f;
    public float SlideMaxRoll = 0.75f;
    public float SlideMinRoll = 0.5f;
	
	/// <summary>
	/// Brings the value into 0..unitsPerAxis, upper bound included. With 9: -2 becomes 7, 20
	/// becomes 2, and 9 stays 9. If GlobalsManager is missing, the value is returned unchanged.
	/// </summary>
	private int WrapValue(int input)
	{
		if (GlobalsManager.Instance != null) {
			int unitsPerAxis = GlobalsManager.Instance.UnitsPerAxis;
			while (input < 0) {
				input += unitsPerAxis;
			}
			while (input > unitsPerAxis) {
				input -= unitsPerAxis;
			}
		}
		
		return input;
	}

    public void CommitPiece()
    {
        // The next piece is consumed, and the commit cool-down starts, even when the layer check
        // rejects the drop.
        if (GameplayManager.Instance.CurrentMagnetState == MagnetState.Inactive) {
            Levels.EPieces p = GameplayManager.Instance.ConsumeNextDropPiece();
            int layer = MapManager.Instance.GetHighestLayerForNewPiece(p, currentHorizPosition, currentVertPosition);
            if (layer <= GlobalsManager.Instance.MaxLayers) {
                MapManager.Instance.CommitPiece(currentHorizPosition, currentVertPosition, p, DropType.User, true, true);
                MapManager.Instance.CheckForMatchAtPosition(GameplayManager.Instance.PeekNextPiece(), currentHorizPosition, currentVertPosition);
            }
            StartCommitInputDelay();
        }
    }

    private void DoEMPiece(Vector2 position)
    {
        EMTime = 0f;

        if (GameplayManager.Instance.CurrentMagnetState == MagnetState.Inactive) {

            // check under piece
            int horizUsePosition = MapPoint.WrapPoint(GetCurrentX());
            int vertUsePosition = MapPoint.WrapPoint(GetCurrentY());

            PieceBehaviour piece = MapManager.Instance.GetRootPieceAtLocation(horizUsePosition, vertUsePosition);
            // The grab runs only if a root piece sits under the current cell and GameplayManager
            // accepts it.
            if (piece != null && GameplayManager.Instance.DoEMGrab(piece)) {
                AudioManager.Instance.PlaySfx(Sfx.BlockEMActivate);
                MapManager.Instance.ResetEMTracking();
                MapManager.Instance.ReactivateUnderPieceAtLocation(piece);
                GameplayManager.Instance.StartEMTimerScale();
            }
        }
        else if (GameplayManager.Instance.CurrentMagnetState == MagnetState.Moving) {
            AudioManager.Instance.StopEffect(Sfx.BlockEMDrag);
            Levels.EPieces p = GameplayManager.Instance.CurrentMagnetPiece;
            // If the piece does not fit, the drag sound stops but the magnet keeps its piece.
            int layer = MapManager.Instance.GetHighestLayerForNewPiece(p, currentHorizPosition, currentVertPosition);
            if (layer <= GlobalsManager.Instance.MaxLayers) {

                AudioManager.Instance.StopEMTurn();
                MapManager.Instance.CommitPiece(currentHorizPosition, currentVertPosition, p, DropType.Magnet, true, true);
                MapManager.Instance.CheckForMatchAtPosition(p, currentHorizPosition, currentVertPosition);
                GameplayManager.Instance.StopEMTimerScale();
            }
        }
    }
	
	public int GetCurrentX()
	{
		return WrapValue(currentHorizPosition);
	}
	
	public int GetCurrentY()
	{
		return WrapValue(currentVertPosition);
	}

    public void SetInputState(InputModes mode)
    {
        // Setting the current mode again does nothing. A change stops the running loop before the
        // new mode's loop starts, so one loop coroutine runs at a time.
        if (inputMode != mode) {
            inputMode = mode;
            StopCoroutine("UpdateForGameplayState");
            StopCoroutine("UpdateForMenuState");
            // NoInput starts no loop, so all polling stops. Entering Menu also clears CounterSpin.
            if (inputMode == InputModes.Gameplay) {
                StartCoroutine("UpdateForGameplayState");
            }
            else if (inputMode == InputModes.GameplayMenu) {
                StartCoroutine("UpdateForMenuState");
            }
            else if (inputMode == InputModes.Menu) {
                CounterSpin = false;
                StartCoroutine("UpdateForMenuState");
            }
        }
    }

    public void UnsubscribeInputEvents()
    {
        // Removing a new delegate works because C# delegates compare by target and method.
        Tap.SingleTap -= new TapEventHandler(DoEMPiece);
        Tap.DoubleTap -= new TapEventHandler(DoCommitEvent);
        Tap.TripleTap -= new TapEventHandler(DoEMCommitEvent);
        SmoothScroller.Rotate -= new OnRotateEventHandler(DoRotate);
    }

    public void SubscribeInputEvents()
    {
        Tap.SingleTap += new TapEventHandler(DoEMPiece);
        Tap.DoubleTap += new TapEventHandler(DoCommitEvent);
        Tap.TripleTap += new TapEventHandler(DoEMCommitEvent);
        SmoothScroller.Rotate += new OnRotateEventHandler(DoRotate);
    }

    public void SubscribeDoubleTapEvents()
    {
        // Adding without a matching remove makes the handler run once per subscription.
        Tap.DoubleTap += new TapEventHandler(DoCommitEvent);
    }

    public void UnsubscribeDoubleTapEvents()
    {
        Tap.DoubleTap -= new TapEventHandler(DoCommitEvent);
    }

    public void SubscribeSingleTapEvents()
    {
        Tap.SingleTap += new TapEventHandler(DoEMPiece);
    }

    public void UnsubscribeSingleTapEvents()
    {
        Tap.SingleTap -= new TapEventHandler(DoEMPiece);
    }

    public void SubscribeRotateEvents()
    {
        SmoothScroller.Rotate += new OnRotateEventHandler(DoRotate);
    }

    public void UnsubscribeRotateEvents()
    {
        SmoothScroller.Rotate -= new OnRotateEventHandler(DoRotate);
    }

    public void InitilizeLevel()
    {
        int limit = Mathf.FloorToInt(GlobalsManager.Instance.UnitsPerAxis / 2f);
        currentHorizPosition = limit;
        currentVertPosition = limit;
        deltaScrollPosition = Vector2.zero;
        // If the mode is already Gameplay, the running loop continues and is not restarted.
        SetInputState(InputModes.Gameplay);
    }

    #region event handles

	private void OnGameResetEvent(OnGameResetEventHandler eventArgs)
	{
		// Unlike InitilizeLevel, this keeps the fractional scroll offset.
		int limit = Mathf.FloorToInt(GlobalsManager.Instance.UnitsPerAxis / 2f);
		currentHorizPosition = limit;
		currentVertPosition = limit;
        SetInputState(InputModes.GameplayMenu);
	}
	
	private void OnGameOverEvent(OnGameOverHandler eventArgs) 
	{
		int limit = Mathf.FloorToInt(GlobalsManager.Instance.UnitsPerAxis / 2f);
		currentHorizPosition = limit;
		currentVertPosition = limit;
        SetInputState(InputModes.GameplayMenu);

        // achievement for counter sphere spin
        if (!CounterSpin && MapManager.Instance.Data.LevelNumber > 7) {
            AchievementManager.Instance.ReportAchievement("grp.Achievement_OneWay", 100f);
        }
	}
	
	private void OnLoadLevelEvent(OnLoadLevelEventHandler eventArgs) 
	{
        SetInputState(InputModes.Gameplay);
	}

    private void OnRequestPauseEvent(OnRequestPauseEventHandler eventArgs)
    {
        if (eventArgs.Pause) {
            AudioManager.Instance.StopSphereTurn();
            AudioManager.Instance.StopEMTurn();
        }
        // Unpausing re-enters Gameplay, which brings back the one-second wait before input is
        // read.
        SetInputState(eventArgs.Pause ? InputModes.Menu : InputModes.Gameplay);
    }

    private void OnInputCommitEvent(OnInputCommitEventHandler eventArgs)
    {
        // A commit from elsewhere drops any partly counted tap sequence.
        Tap.Reset();
    }

	private void OnLoadGameEvent(OnLoadGameEventHandler eventArgs)
	{
        // Stops both loops without starting another.
        SetInputState(InputModes.NoInput);
	}
    
    #endregion
}
