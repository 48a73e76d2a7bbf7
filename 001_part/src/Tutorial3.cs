using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One-box tutorial: shows text and a rotated arrow, waits for a double tap, then restores input,
/// time tracking and timeouts and sets Tutorial3Complete.
/// </summary>
public class Tutorial3 : MonoBehaviour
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
	private List<int> textIndicies;

	[SerializeField] public TutorialManager.TutorialTextRecord[] Step1Text;

	// Set box poition
	[SerializeField]public Vector3 boxRightPosition = new Vector3(775f,-350f,0f);
	[SerializeField]public Vector3 boxCenterPosition = new Vector3(0f,0f,0f);
	[SerializeField]public Vector3 boxLeftPosition = new Vector3(0f,0f,0f);
	[SerializeField]public Vector3 arrowPosition = new Vector3(400f,-300f,0f);
	[SerializeField]public Vector3 arrowRotation = new Vector3(0f,0f,0f);
	
	// Set delay time before show box on screen
	[SerializeField]public float Step1BoxDelay = 1.0f;

	// Flag to proceed next step
	private bool inputDoubleTapEvent = false;
	
	#endregion
	
	#region Methods
	
	// Start method
	private void Start()
	{
		TestFlightPlugin.RecordCheckpoint("Running tutorial 3");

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
		// Removing the handlers keeps the input singleton from calling this object after it is
		// destroyed.
		this.inputManager.Tap.DoubleTap -= InputFilterDTEvent;
	}

	// single tap event method
	private void InputFilterEvent( Vector2 position )
	{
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
		// Ends the coroutine before its last part, so the completion flag and the restored timing
		// are not set after a reset.
		StopAllCoroutines();

		DestroyBoxText();

		this.tutorialLayout.removeChildren(true);
	}
	
	/// IEnumerator routine that acts as a sequencer for the tutorial process.
	IEnumerator DoTutorial()
	{
		Debug.Log("Starting tutorial 3");

		// wait till notice 1 delay
		yield return new WaitForSeconds(Step1BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxCenterPosition;

		// create box text
		CreateBoxText( Step1Text, UITextAlignMode.Center );

		// Create arrow cursor sprite
		UISprite arrowSprite = UISprite.create( this.toolkit, "ArrowCursor.png", 0, 0, 0 );
		arrowSprite.centerize();
		tutorialLayout.addChild( arrowSprite );

		arrowSprite.localPosition = arrowPosition;
		// Only the arrow is rotated; the box keeps its default orientation.
		arrowSprite.eulerAngles = arrowRotation;

		// Cleared before the wait so only a double tap made while the box is shown ends the
		// tutorial.
		this.inputDoubleTapEvent = false;
		while( this.inputDoubleTapEvent == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);
		
		// Input is restored after the box text and sprites are removed.
		inputManager.SubscribeInputEvents();

		// All right tutorial game is going
		// Set time back
		ScoreManager.Instance.IsTrackingTime = true;

		// Enable game play time outs and the timer highlight
		GameplayManager.Instance.TimeoutEnabled = true;
		GameplayManager.Instance.TimerHighlightEnabled = true;

		// Mark tutorial as completed
		GlobalsManager.Instance.Tutorial3Complete = true;
	}

	// Game reset event
	private void OnGameResetEvent( OnGameResetEventHandler eventArgs )
	{
		DestroyTutorial();
	}

	#endregion
}
