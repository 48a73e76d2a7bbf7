using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Drives the second tutorial as one coroutine: the timer and timeout stay off until the last
/// double tap, then tracking and timeouts come back and Tutorial2Complete is set.
/// </summary>
public class Tutorial2 : MonoBehaviour
{
	#region Variables

	// Input manager instance
	private InputBehaviour inputManager = null;
	
	// Toolkit instance
	private UIToolkit toolkit = null;
	
	// UI layout instance
	private UIAbsoluteLayout tutorialLayout = null;
	
	// Box sprite instance
	private UISprite boxSprite = null;
	
	// Manage Text instances
	private UIText text = null;
	/// <summary>
	/// Indices returned by addTextInstance for the current box; DestroyBoxText deletes exactly
	/// these and empties the list, so each step's text is removed before the next is added.
	/// </summary>
	private List<int> textIndicies;

	[SerializeField] public TutorialManager.TutorialTextRecord[] Step1Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step2Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step3Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step4Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step5Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step6Text;

	// Set box poition
	[SerializeField]public Vector3 boxRightPosition = new Vector3(775f,-350f,0f);
	[SerializeField]public Vector3 boxCenterPosition = new Vector3(0f,0f,0f);
	[SerializeField]public Vector3 boxLeftPosition = new Vector3(0f,0f,0f);
	[SerializeField]public Vector3 arrowPosition = new Vector3(400f,-300f,0f);

	// Set delay time before show box on screen
	[SerializeField]public float Step1BoxDelay = 1.0f;
	[SerializeField]public float Step2BoxDelay = 3.0f;
	[SerializeField]public float Step3BoxDelay = 1.0f;
	[SerializeField]public float Step3ArrowDelay = 1.0f;
	[SerializeField]public float Step3ArrowDuration = 2.0f;
	[SerializeField]public float Step4BoxDelay = 1.0f;
	[SerializeField]public float Step5BoxDelay = 1.0f;
	[SerializeField]public float Step5ArrowDelay = 1.0f;
	[SerializeField]public float Step5ArrowDuration = 2.0f;
	[SerializeField]public float Step6BoxDelay = 1.0f;
	[SerializeField]public float Step6ArrowDelay = 1.0f;
	[SerializeField]public float Step6ArrowDuration = 2.0f;

	// Flag to proceed next step
	private bool inputEvent = false;
	/// <summary>
	/// Set by the tap handlers and polled by DoTutorial; each wait resets it first so a tap from an
	/// earlier step cannot skip the next one.
	/// </summary>
	private bool inputDoubleTapEvent = false;
	/// <summary>
	/// Set only by OnNeighbourMatchedEvent, which arrives through the message system subscribed in
	/// Start.
	/// </summary>
	private bool IsNeighbourMatching = false;

	#endregion
	
	#region Methods
	
	// Start method
	private void Start()
	{
		// Recorded before any manager is touched, so the checkpoint is logged even if setup below
		// fails.
		TestFlightPlugin.RecordCheckpoint("Running tutorial 2");

		// Subscribe to the message system
		GameUtility.SubscribeToMessages(this.gameObject);
		
		// Remove timeout from the game
		GameplayManager.Instance.TimeoutEnabled = false;

		// Remove timer highlight
		GameplayManager.Instance.TimerHighlightEnabled = false;

		// No time back when play Tutorial
		ScoreManager.Instance.IsTrackingTime = false;

		// set up required managers and create asset instances
		ScreenManager mgrScreen = (ScreenManager)FindObjectOfType(typeof(ScreenManager));
		this.toolkit = mgrScreen.HUD;
		this.text = mgrScreen.GameplayText;

		// Set up tap filtering events
		this.inputManager = InputBehaviour.Instance;
		this.inputManager.Tap.SingleTap += InputFilterEvent;
		this.inputManager.Tap.DoubleTap += InputFilterDTEvent;
		// Turned back on in OnDestroy; nothing else in this class restores it.
		this.inputManager.EnableEMAutoDrop = false;

		// List of text indicies
		this.textIndicies = new List<int>();
		
		// Create first layer
		this.tutorialLayout = new UIAbsoluteLayout();

		// Create a coroutine instance for the tutorial process
		// We're using a Coroutine because it helps to control flow of execution
		// and invokes particular behaviors at pre-defined points of the game execution.
		StartCoroutine("DoTutorial");
	}
	
	// Unsubscribe from messages and input events on Destroy
	private void OnDestroy()
	{
		// Unsubscribe from the message system
		GameUtility.UnsubscribeFromMessages(this.gameObject);
		
		// Remove tap filtering events
		this.inputManager.Tap.SingleTap -= InputFilterEvent;
		// Handlers are removed here because the input singleton outlives this object and would
		// otherwise keep calling into it.
		this.inputManager.Tap.DoubleTap -= InputFilterDTEvent;
		this.inputManager.EnableEMAutoDrop = true;
	}

	// single tap event method
	private void InputFilterEvent( Vector2 position )
	{
		this.inputEvent = true;
	}	

	// doulbe tap tap event method
	private void InputFilterDTEvent( Vector2 position )
	{
		this.inputDoubleTapEvent = true;
	}	

	// create box text instance
	private void CreateBoxText( TutorialManager.TutorialTextRecord[] boxText, UITextAlignMode align )
	{
		foreach(TutorialManager.TutorialTextRecord record in boxText)
		{
			int xPos = (int)record.Position.x;
			int yPos = (int)record.Position.y;
			int zOrder = (int)record.Position.z;
			var instance = this.text.addTextInstance( record.Text, xPos, yPos, record.Scale, zOrder, Color.white, align );
			this.textIndicies.Add( instance.textIndex );
		}
	}

	// destroy box text instance
	private void DestroyBoxText()
	{
		foreach( int index in this.textIndicies )
		{
			this.text.deleteText( index );
		}
		this.textIndicies.Clear();
	}
	
	// destroy tutorial instance
	public void DestroyTutorial()
	{
		// Stops the sequence mid-step, so the end of DoTutorial never runs: timing, timeouts and
		// the completion flag stay as the tutorial left them.
		StopAllCoroutines();

		DestroyBoxText();

		this.tutorialLayout.removeChildren(true);
	}
	
	/// IEnumerator routine that acts as a sequencer for the tutorial process.
	IEnumerator DoTutorial()
	{
		Debug.Log("Starting tutorial 2");
		// wait till notice 1 delay
		yield return new WaitForSeconds(Step1BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxCenterPosition;

		// create box text
		CreateBoxText( Step1Text, UITextAlignMode.Center );

		// Cleared just before waiting so only a double tap made while this box is shown advances.
		this.inputDoubleTapEvent = false;
		while( this.inputDoubleTapEvent == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);

		// wait till notice 2 delay
		yield return new WaitForSeconds(Step2BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxCenterPosition;

		// create box text
		CreateBoxText( Step2Text, UITextAlignMode.Center );

		this.inputDoubleTapEvent = false;
		while( this.inputDoubleTapEvent == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);
		
		// wait till notice 3 delay
		yield return new WaitForSeconds(Step3BoxDelay);
		
		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxRightPosition;

		// create box text
		CreateBoxText( Step3Text, UITextAlignMode.Right );

		yield return new WaitForSeconds(Step3ArrowDelay);

		// Create arrow cursor sprite
		UISprite arrowSprite = UISprite.create( this.toolkit, "ArrowCursor.png", 0, 0, 0 );
		arrowSprite.centerize();
		tutorialLayout.addChild( arrowSprite );

		arrowSprite.localPosition = arrowPosition;

		// wait in arrow duratio
		float currentTime = 0.0f;
		while( currentTime < Step3ArrowDuration )
		{
			// Polls in 0.1 second steps; with the default 2.0 seconds the arrow stays for about
			// twenty polls, and any duration rounds up to the next tenth.
			yield return new WaitForSeconds(0.1f);
			currentTime += 0.1f;
		}
		this.tutorialLayout.removeChild( arrowSprite, true );
		
		// wait till notice 4 delay
		yield return new WaitForSeconds(Step4BoxDelay);
		
		// Rotation and single taps are opened only for this step so the player can make the
		// neighbour match the step waits for.
		inputManager.SubscribeRotateEvents();
		inputManager.SubscribeSingleTapEvents();

		// set text, in place of step 3's
		this.DestroyBoxText();
		CreateBoxText( Step4Text, UITextAlignMode.Right );

		// Cleared before waiting so a match made earlier does not end this step at once.
		this.IsNeighbourMatching = false;
		while( this.IsNeighbourMatching == false )
		{
			yield return null;
		}
		
		inputManager.UnsubscribeSingleTapEvents();
		inputManager.UnsubscribeRotateEvents();


		// Stops the effect started by the match before the next box appears.
		AudioManager.Instance.StopEffect();
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);
		
		
		// prepare for next step
		this.inputEvent = false;
		this.inputDoubleTapEvent = false;
		
		// wait till notice 5 delay
		yield return new WaitForSeconds(Step5BoxDelay);
		
		// Create box sprite at left position
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxLeftPosition;

		// create box text
		CreateBoxText( Step5Text, UITextAlignMode.Right );

		yield return new WaitForSeconds(Step5ArrowDelay);
		
		// Create arrow cursor sprite
		arrowSprite = UISprite.create( this.toolkit, "ArrowCursor.png", 0, 0, 0 );
		arrowSprite.centerize();
		tutorialLayout.addChild( arrowSprite );

		arrowSprite.localPosition = arrowPosition;

		this.inputManager.SubscribeSingleTapEvents();
		this.inputManager.SubscribeDoubleTapEvents();

		// wait in arrow duration or until a tap
		currentTime = 0.0f;
		// Ends early on a tap, so the arrow is removed as soon as the player reacts rather than
		// after the full duration.
		while( this.inputEvent == false  && this.inputDoubleTapEvent == false && currentTime < Step5ArrowDuration)
		{
			yield return new WaitForSeconds(0.1f);
			currentTime += 0.1f;
		}
		this.tutorialLayout.removeChild( arrowSprite, true );

		// If the arrow timed out with no tap, this keeps the box up until a single or double tap
		// arrives.
		while( this.inputEvent == false && this.inputDoubleTapEvent == false )
		{
			yield return null;
		}

		this.inputManager.UnsubscribeDoubleTapEvents();
		this.inputManager.UnsubscribeSingleTapEvents();
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);

		// wait till notice 6 delay
		yield return new WaitForSeconds(Step6BoxDelay);
		
		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxRightPosition;

		// create box text
		CreateBoxText( Step6Text, UITextAlignMode.Right );
		
		yield return new WaitForSeconds(Step6ArrowDelay);
		
		// Create arrow cursor sprite
		arrowSprite = UISprite.create( this.toolkit, "ArrowCursor.png", 0, 0, 0 );
		arrowSprite.centerize();
		tutorialLayout.addChild( arrowSprite );

		arrowSprite.localPosition = arrowPosition;
		
		// Subscribe DoubleTap for while tutorial

		inputManager.SubscribeDoubleTapEvents();
		// Cleared after subscribing so a double tap left over from step 5 does not skip this box.
		this.inputDoubleTapEvent = false;

		while( this.inputDoubleTapEvent == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);

		inputManager.UnsubscribeDoubleTapEvents();
		// Full input comes back only after the last box is gone.
		inputManager.SubscribeInputEvents();

		// All right tutorial game is going
		// Set time back
		ScoreManager.Instance.IsTrackingTime = true;

		// Enable game play time outs and the timer highlight
		GameplayManager.Instance.TimeoutEnabled = true;
		GameplayManager.Instance.TimerHighlightEnabled = true;

		// Mark tutorial as completed
		GlobalsManager.Instance.Tutorial2Complete = true;
	}

	// Neighbour matched event
	private void OnNeighbourMatchedEvent( OnNeighbourMatchedEventHandler eventArgs )
	{
		this.IsNeighbourMatching = true;
	}

	// Game reset event
	private void OnGameResetEvent( OnGameResetEventHandler eventArgs )
	{
		DestroyTutorial();
	}

	#endregion
}
