/*
 * Runs a four-step in-game tutorial as a single coroutine. Each step waits a delay, shows a box
 * sprite with text, then shows an arrow. The step stays open until its trigger arrives: a double
 * tap, or the shadow-matched message for step two. Message handlers and input callbacks only set
 * flags, which the coroutine polls. Input subscriptions on InputBehaviour are switched on and off
 * per step. At the end, time tracking is restored, the tutorial is marked complete and a game-over
 * message is broadcast.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tutorial1 : MonoBehaviour 
{
	private InputBehaviour  inputManager;
	private UIToolkit 		toolkit;
	private UIAbsoluteLayout tutorialLayout;
	private UISprite 		boxSprite;
    private UIText  text;
	/// <summary>
	/// Text indices returned by addTextInstance, so DestroyBoxText deletes exactly the texts the
	/// current step created.
	/// </summary>
	private List<int>       textIndicies;

	public TutorialManager.TutorialTextRecord[] Step1Text;
	public TutorialManager.TutorialTextRecord[] Step2Text;
	public TutorialManager.TutorialTextRecord[] Step3Text;
	public TutorialManager.TutorialTextRecord[] Step4Text;

	/// <summary>
	/// Applied as localPosition after centerize, and reused by all four steps.
	/// </summary>
	public Vector3 boxRightPosition  = Vector3.zero;
	public Vector3 arrowPosition     = Vector3.zero;

    /// <summary>
    /// Delays are in seconds. ArrowDuration is counted in 0.1-second waits, so 3.0 means about 30
    /// waits before the arrow is removed.
    /// </summary>
    public float Step1BoxDelay   = 1.0f;
    public float Step1ArrowDelay = 1.0f;
	public float Step1ArrowDuration = 3.0f;

    public float Step2BoxDelay   = 1.0f;
    public float Step2ArrowDelay = 1.0f;
	public float Step2ArrowDuration = 3.0f;

    public float Step3BoxDelay   = 1.0f;
    public float Step3ArrowDelay = 1.0f;
	public float Step3ArrowDuration = 1.0f;

    public float Step4BoxDelay   = 1.0f;
    public float Step4ArrowDelay = 1.0f;
	public float Step4ArrowDuration = 1.0f;

	/// <summary>
	/// Set by the double-tap callback and cleared just before each step that waits for it.
	/// </summary>
	private bool inputDoubleTapEvent;
	/// <summary>
	/// Set by the message handlers below and polled by DoTutorial.
	/// </summary>
	bool IsShadowMatching ;
	bool CanProceed;

	private void Start()
	{		
		TestFlightPlugin.RecordCheckpoint("Running tutorial 1");
		
		// Lets the On...Event methods below receive broadcast messages; OnDestroy unsubscribes.
		GameUtility.SubscribeToMessages(gameObject);
        GameplayManager gameManager = GameplayManager.Instance;
        // Timeouts and time tracking are off during the tutorial; time tracking is turned back on
        // at the end of DoTutorial.
        gameManager.TimeoutEnabled = false;
        gameManager.TimerHighlightEnabled = false; 

        ScoreManager scoreManager = ScoreManager.Instance;
        scoreManager.IsTrackingTime = false;
		
		ScreenManager screenManager  = FindObjectOfType(typeof(ScreenManager)) as ScreenManager;
		this.toolkit  = screenManager.HUD;	
        // Relies on ScreenManager.Start having already built GameplayText.
        this.text = screenManager.GameplayText;
		this.inputManager = InputBehaviour.Instance;

        // Single taps and rotation reach a handler that does nothing; only double taps set a flag.
        this.inputManager.Tap.SingleTap += this.InputFilterEvent;
        this.inputManager.Tap.DoubleTap += this.InputFilterDTEvent;
		this.inputManager.SmoothScroller.Rotate   += this.InputFilterEvent;
		
		this.textIndicies = new List<int>();
		
		this.tutorialLayout = new UIAbsoluteLayout();

        // Started by name, so StopAllCoroutines in DestroyTutorial can halt it partway through.
        this.StartCoroutine("DoTutorial");
	}

    private void OnDestroy()
    {
        GameUtility.UnsubscribeFromMessages(gameObject);
		this.inputManager.Tap.SingleTap -= this.InputFilterEvent;
		this.inputManager.Tap.DoubleTap -= this.InputFilterDTEvent;
		this.inputManager.SmoothScroller.Rotate   -= this.InputFilterEvent;
    }

	private void InputFilterEvent(Vector2 position)
	{
	}
	
	private void InputFilterDTEvent(Vector2 position)
	{
		this.inputDoubleTapEvent = true;
	}

	private void CreateBoxText(TutorialManager.TutorialTextRecord[] boxText) 
	{
		foreach(TutorialManager.TutorialTextRecord i in boxText)
		{
			// Position components are truncated to ints, and z is passed as the depth argument.
			int x = (int) i.Position.x;
			int y = (int) i.Position.y;
			int z = (int) i.Position.z;
			
			UITextInstance textInstance = this.text.addTextInstance(i.Text,x,y,i.Scale,z,Color.white, UITextAlignMode.Right, UITextVerticalAlignMode.Top);					
			this.textIndicies.Add(textInstance.textIndex);
		}
	}

	private void DestroyBoxText()
	{
		foreach(int index in this.textIndicies)
		{
			this.text.deleteText(index);
		}
		
		// Cleared after deleting, so a repeated call does nothing and the next step starts with an
		// empty list.
		this.textIndicies.Clear();
	}

	public void DestroyTutorial()
	{
		// Stops the tutorial mid-step, then removes its texts and every sprite in the layout.
		this.StopAllCoroutines();

		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);
	}
	
	private IEnumerator DoTutorial()
	{
        Debug.Log("Starting tutorial 1");
        // Step 1 waits for a double tap.
        yield return new WaitForSeconds( this.Step1BoxDelay );

        this.boxSprite = UISprite.create(this.toolkit,  "TutorialBox.png", 0, 0, 0);
        this.boxSprite.centerize();
        this.tutorialLayout.addChild(this.boxSprite);
		this.boxSprite.localPosition = this.boxRightPosition;

		this.CreateBoxText(this.Step1Text);

        yield return new WaitForSeconds( this.Step1ArrowDelay );

		UISprite arrowSprite = UISprite.create(this.toolkit,  "ArrowCursor.png", 0, 0, 0);
		arrowSprite.centerize();
        this.tutorialLayout.addChild(arrowSprite);
		arrowSprite.localPosition = this.arrowPosition;
		
		this.inputDoubleTapEvent = false;
		
		float currentTime = 0.0f;
		
		// The arrow stays up until a double tap or the duration, checked every 0.1 s. After a
		// timeout, the step keeps waiting for the tap every frame without the arrow.
		while(!this.inputDoubleTapEvent && currentTime < this.Step1ArrowDuration)
		{
			yield return new WaitForSeconds(0.1f);
			currentTime += 0.1f;
		}		

		this.tutorialLayout.removeChild( arrowSprite, true );

		while(!this.inputDoubleTapEvent)
		{
			yield return null;
		}
		
		this.DestroyBoxText();
		// Removes the box, and the arrow too if it is still a child.
		this.tutorialLayout.removeChildren( true );
		
		yield return new WaitForSeconds( this.Step2BoxDelay );

		// Step 2 enables rotation and waits for the shadow-matched message.
		this.inputManager.SubscribeRotateEvents();

		this.boxSprite = UISprite.create(this.toolkit,  "TutorialBox.png", 0, 0, 0);
		this.boxSprite.centerize();
		this.tutorialLayout.addChild(this.boxSprite);
		this.boxSprite.localPosition = this.boxRightPosition;
		
		this.CreateBoxText(this.Step2Text);
		
		yield return new WaitForSeconds( this.Step2ArrowDelay );
		
		arrowSprite = UISprite.create(this.toolkit,  "ArrowCursor.png", 0, 0, 0);
		arrowSprite.centerize();
		this.tutorialLayout.addChild(arrowSprite);
		arrowSprite.localPosition = this.arrowPosition;

		// Reset here, so a match reported before this point does not finish the step.
		this.IsShadowMatching = false;

		currentTime = 0.0f;
		while(!this.IsShadowMatching  && currentTime < this.Step2ArrowDuration)
		{
			yield return new WaitForSeconds(0.1f);
			currentTime += 0.1f;
		}		

		this.tutorialLayout.removeChild( arrowSprite, true );

		while(!this.IsShadowMatching )
		{
			yield return null;
		}

		this.inputManager.UnsubscribeRotateEvents();

		this.DestroyBoxText();
		this.tutorialLayout.removeChildren(true);

		yield return new WaitForSeconds( this.Step3BoxDelay );

		this.boxSprite = UISprite.create(this.toolkit,  "TutorialBox.png", 0, 0, 0);
		this.boxSprite.centerize();
		this.tutorialLayout.addChild(this.boxSprite);
		this.boxSprite.localPosition = this.boxRightPosition;
		
		this.CreateBoxText(this.Step3Text);
		
		yield return new WaitForSeconds( this.Step3ArrowDelay );

		// Step 3 enables double taps and rotation and waits for a double tap.
		this.inputManager.SubscribeDoubleTapEvents();
		this.inputManager.SubscribeRotateEvents();

		arrowSprite = UISprite.create(this.toolkit,  "ArrowCursor.png", 0, 0, 0);
		arrowSprite.centerize();
		this.tutorialLayout.addChild(arrowSprite);
		arrowSprite.localPosition = this.arrowPosition;
		
		this.inputDoubleTapEvent = false;
		
		currentTime = 0.0f;
		
		while(!this.inputDoubleTapEvent && currentTime < this.Step3ArrowDuration)
		{
			yield return new WaitForSeconds(0.1f);
			currentTime += 0.1f;
		}		

		this.tutorialLayout.removeChild( arrowSprite, true );

		while(!this.inputDoubleTapEvent)
		{
			yield return null;
		}
		
		this.DestroyBoxText();
		this.tutorialLayout.removeChildren( true );

		this.inputManager.UnsubscribeRotateEvents();
		this.inputManager.UnsubscribeDoubleTapEvents();
		// Before step 4, normal input is enabled and the coroutine waits for a proceed message.
		// CanProceed is reset so a later wait needs a fresh message.
		this.inputManager.SubscribeInputEvents();

		while(!this.CanProceed)
		{
			yield return null;
		}
		this.CanProceed = false; 
		this.inputManager.UnsubscribeInputEvents();


		yield return new WaitForSeconds( this.Step4BoxDelay );

        this.boxSprite = UISprite.create(this.toolkit,  "TutorialBox.png", 0, 0, 0);
        this.boxSprite.centerize();
        this.tutorialLayout.addChild(this.boxSprite);
		this.boxSprite.localPosition = this.boxRightPosition;

		this.CreateBoxText(this.Step4Text);

        yield return new WaitForSeconds( this.Step4ArrowDelay );
		// Step 4 enables only double taps.
		this.inputManager.SubscribeDoubleTapEvents();

		arrowSprite = UISprite.create(this.toolkit,  "ArrowCursor.png", 0, 0, 0);
		arrowSprite.centerize();
        this.tutorialLayout.addChild(arrowSprite);
		arrowSprite.localPosition = this.arrowPosition;

		this.inputDoubleTapEvent = false;

		currentTime = 0.0f;
		while(!this.inputDoubleTapEvent && currentTime < this.Step4ArrowDuration)
		{
			yield return new WaitForSeconds(0.1f);
			currentTime += 0.1f;
		}		

		this.tutorialLayout.removeChild( arrowSprite, true );

		while(!this.inputDoubleTapEvent)
		{
			yield return null;
		}

		this.DestroyBoxText();
		this.tutorialLayout.removeChildren( true );

		this.inputManager.UnsubscribeDoubleTapEvents();
		// Restores normal input once the last step is done.
		this.inputManager.SubscribeInputEvents();

		ScoreManager.Instance.IsTrackingTime = true;
		GlobalsManager.Instance.Tutorial1Complete = true;
		
		// Ends the level through the game-over message, passing the current map's object and data.
		GameUtility.BroadcastMessage(OnGameOverHandler.EventName, new OnGameOverHandler(MapManager.Instance.gameObject, true, MapManager.Instance.Data));
    }

	private void OnShadowMatchedEvent(OnShadowMatchedEventHandler eventArgs)
	{
		this.IsShadowMatching  = true;
	}
	
	private void OnTutorialProceedEvent(OnTutorialProceedEventHandler eventArgs)
	{
		this.CanProceed = true;
	}
	
	private void OnGameResetEvent(OnGameResetEventHandler eventArgs)
	{
		// A game reset tears down whatever step is showing.
		this.DestroyTutorial();
	}
}
