using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Three-box tutorial: timeouts return after the second box, and the last box waits for a piece
/// commit before time tracking resumes and Tutorial4Complete is set.
/// </summary>
public class Tutorial4 : MonoBehaviour
{
	#region Variables

	// Input manager instance
	private InputBehaviour inputManager = null;

	// Gameplay manager instance
	private GameplayManager gamplayManager = null;
	
	// Toolkit instance
	private UIToolkit toolkit = null;
	
	// UI layout instance
	private UIAbsoluteLayout tutorialLayout = null;
	
	// Box sprite instance
	private UISprite boxSprite = null;
	
	// Arrow sprite instance
	private UISprite arrowSprite = null;
	
	// Manage Text instances
	private UIText text = null;
	private List<int> textIndicies;

	[SerializeField] public TutorialManager.TutorialTextRecord[] Step1Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step2Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step3Text;

	// Set box poition
	[SerializeField]public Vector3 boxRightPosition = new Vector3(775f,-350f,0f);
	[SerializeField]public Vector3 boxCenterPosition = new Vector3(512f,-384f,0f);
	[SerializeField]public Vector3 boxLeftPosition = new Vector3(775f,-350f,0f);
	[SerializeField]public Vector3 arrowPosition = new Vector3(400f,-300f,0f);
	[SerializeField]public Vector3 arrowRotation = new Vector3(0f,0f,0f);
	
	// Set delay time before show box on screen
	[SerializeField]public float Step2BoxDelay = 1.0f;
	[SerializeField]public float Step2ArrowDelay = 1.0f;
	/// <summary>
	/// Total time the step 2 arrow stays, counted in 0.1 second polls.
	/// </summary>
	[SerializeField]public float Step2ArrowDuration = 3.0f;
	[SerializeField]public Vector3 Step2ArrowAngle = new Vector3(0f,0f,0f);
	[SerializeField]public float Step3BoxDelay = 1.0f;
	[SerializeField]public float Step3ArrowDelay = 1.0f;
	[SerializeField]public float Step3ArrowDuration = 1.0f;
	[SerializeField]public float Step1BoxDelay = 1.0f;

	// Flag to proceed next step
	private bool inputDoubleTapEvent = false;
	/// <summary>
	/// Set by OnInputCommitEvent; cleared right before the step 3 wait so an earlier commit does
	/// not count.
	/// </summary>
	private bool IsCommited = false;

	#endregion
	
	#region Methods
	
	// Start method
	private void Start()
	{
		TestFlightPlugin.RecordCheckpoint("Running tutorial 4");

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
		StopAllCoroutines();

		DestroyBoxText();

		// Stops the coroutine first, so no step can add new sprites after the layout is cleared.
		this.tutorialLayout.removeChildren(true);
	}
	
	/// IEnumerator routine that acts as a sequencer for the tutorial process.
	IEnumerator DoTutorial()
	{
		Debug.Log("Starting tutorial 4");

		// wait till notice 1 delay
		yield return new WaitForSeconds(Step1BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxCenterPosition;

		// create box text
		CreateBoxText( Step1Text, UITextAlignMode.Right );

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
		CreateBoxText( Step2Text, UITextAlignMode.Right );

		yield return new WaitForSeconds(Step2ArrowDelay);

		// Create arrow cursor sprite
		arrowSprite = UISprite.create( this.toolkit, "ArrowCursor.png", 0, 0, 0 );
		arrowSprite.centerize();
		tutorialLayout.addChild( arrowSprite );

		arrowSprite.localPosition = arrowPosition;
		arrowSprite.eulerAngles = Step2ArrowAngle;

		// wait in arrow duratio
		float currentTime = 0.0f;
		// Default 3.0 seconds gives about thirty polls of 0.1 seconds; the double-tap wait begins
		// only after the arrow is gone.
		while( currentTime < Step2ArrowDuration )
		{
			yield return new WaitForSeconds(0.1f);
			currentTime += 0.1f;
		}
		this.tutorialLayout.removeChild( arrowSprite, true );

		
		// waiting for double tap
		this.inputDoubleTapEvent = false;
		while( this.inputDoubleTapEvent == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);

		// Enable game play time outs after double tap
		GameplayManager.Instance.TimeoutEnabled = true;

		// wait till notice 3 delay
		yield return new WaitForSeconds(Step3BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxCenterPosition;

		// create box text
		CreateBoxText( Step3Text, UITextAlignMode.Right );

		// Cleared so only a commit made after this box appears finishes the tutorial.
		IsCommited = false;
		while( this.IsCommited == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);
		
		inputManager.SubscribeInputEvents();

		// All right tutorial game is going
		// Set time back
		ScoreManager.Instance.IsTrackingTime = true;
		
		// Enable game play time outs and the timer highlight
		GameplayManager.Instance.TimeoutEnabled = true;
		GameplayManager.Instance.TimerHighlightEnabled = true;

		// Mark tutorial as completed
		GlobalsManager.Instance.Tutorial4Complete = true;
	}

	// Input commit event
	private void OnInputCommitEvent( OnInputCommitEventHandler eventArgs )
	{
		IsCommited = true;
	}
	
	// Game reset event
	private void OnGameResetEvent( OnGameResetEventHandler eventArgs )
	{
		DestroyTutorial();
	}
	
	#endregion
}
