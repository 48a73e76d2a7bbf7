using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Four-box tutorial that commits pieces itself with combos off, waits for a proceed signal, then
/// restores play, sets Tutorial5Complete and broadcasts game over.
/// </summary>
public class Tutorial5 : MonoBehaviour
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
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step2Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step3Text;
	[SerializeField] public TutorialManager.TutorialTextRecord[] Step4Text;

	// Set box poition
	[SerializeField]public Vector3 boxRightPosition = new Vector3(775f,-350f,0f);
	[SerializeField]public Vector3 boxCenterPosition = new Vector3(0f,0f,0f);
	
	// Set delay time before show box on screen
	[SerializeField]public float Step1BoxDelay = 1.0f;
	[SerializeField]public float Step2BoxDelay = 1.0f;
	[SerializeField]public float Step3BoxDelay = 1.0f;
	[SerializeField]public float Step4BoxDelay = 1.0f;

	// Flag to proceed next step
	private bool inputDoubleTapEvent = false;
	/// <summary>
	/// Set only by OnTutorialProceedEvent; cleared after use so a later step does not see an old
	/// signal.
	/// </summary>
	private bool CanProceed = false;

	#endregion
	
	#region Methods
	
	// Start method
	private void Start()
	{
		TestFlightPlugin.RecordCheckpoint("Running tutorial 5");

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
		// Stopping here skips the end of DoTutorial, so combos stay disabled and no game over is
		// broadcast after a reset.
		StopAllCoroutines();

		DestroyBoxText();

		this.tutorialLayout.removeChildren(true);
	}
	
	/// IEnumerator routine that acts as a sequencer for the tutorial process.
	IEnumerator DoTutorial()
	{
		Debug.Log("Starting tutorial 5");

		// wait till notice 1 delay
		yield return new WaitForSeconds(Step1BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxCenterPosition;

		// create box text
		CreateBoxText( Step1Text, UITextAlignMode.Center );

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

		
		// Combos stay off while the tutorial commits pieces itself and are turned back on only at
		// the normal end.
		MapManager.Instance.EnableCombos = false;

		// Auto commit
		InputBehaviour.Instance.CommitPiece();

		// wait till notice 3 delay
		yield return new WaitForSeconds(Step3BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxRightPosition;

		// create box text
		CreateBoxText( Step3Text, UITextAlignMode.Right );

		this.inputDoubleTapEvent = false;
		while( this.inputDoubleTapEvent == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);
		
		// Only a proceed that the commits below bring ends the wait after them.
		this.CanProceed = false;
		
		// Auto commit four pieces, one every 1.2 seconds
		InputBehaviour.Instance.CommitPiece();
		// Each commit is followed by 1.2 seconds, so the four commits and waits take about 4.8
		// seconds before the proceed wait starts.
		yield return new WaitForSeconds(1.2f);

		InputBehaviour.Instance.CommitPiece();
		yield return new WaitForSeconds(1.2f);

		InputBehaviour.Instance.CommitPiece();
		yield return new WaitForSeconds(1.2f);

		InputBehaviour.Instance.CommitPiece();
		yield return new WaitForSeconds(1.2f);

		// waiting for embering commit
		while( this.CanProceed == false )
		{
			yield return null;
		}

		// prepare for next state
		this.CanProceed = false;


		// wait till notice 4 delay
		yield return new WaitForSeconds(Step4BoxDelay);

		// Create box sprite
		boxSprite = UISprite.create( this.toolkit, "TutorialBox.png", 0, 0, 0 );
		boxSprite.centerize();
		tutorialLayout.addChild( boxSprite );

		boxSprite.localPosition = boxRightPosition;

		// create box text
		CreateBoxText( Step4Text, UITextAlignMode.Right );

		this.inputDoubleTapEvent = false;
		while( this.inputDoubleTapEvent == false )
		{
			yield return null;
		}
		
		// destroy tutorial
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);

		// Restore input and combos
		inputManager.SubscribeInputEvents();
		// Combos return together with input, after the last box is closed.
		MapManager.Instance.EnableCombos = true;

		// Enable game play time outs
		GameplayManager.Instance.TimeoutEnabled = true;

		// All right tutorial game is going
		// Set time back
		ScoreManager.Instance.IsTrackingTime = true;

		// Completed Tutorial5
		GlobalsManager.Instance.Tutorial5Complete = true;

		// End the game once the tutorial is done
		GameUtility.BroadcastMessage(OnGameOverHandler.EventName,new OnGameOverHandler( MapManager.Instance.gameObject, false, MapManager.Instance.Data ) );
	}

	// Tutorial proceed event
	private void OnTutorialProceedEvent( OnTutorialProceedEventHandler eventArgs )
	{
		CanProceed = true;
	}

	// Game reset event
	private void OnGameResetEvent( OnGameResetEventHandler eventArgs )
	{
		DestroyTutorial();
	}

	#endregion
}
