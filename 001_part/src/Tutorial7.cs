/*
 * Runs a single tutorial step. Start switches off the gameplay timeout, the timer highlight and
 * score time tracking, attaches tap handlers and starts DoTutorial. That coroutine waits
 * Step1BoxDelay seconds, shows a centred box sprite with the Step1Text lines, and then polls once
 * per frame until InputFilterDTEvent records a double tap. Step 2 removes the box and text, calls
 * SubscribeInputEvents to reverse TutorialManager's earlier UnsubscribeInputEvents, turns the
 * timers back on and sets Tutorial7Complete. OnGameResetEvent calls DestroyTutorial, which stops
 * the coroutine before step 2 runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tutorial7 : MonoBehaviour
{

  public Vector3 boxRightPosition = new Vector3(775.0f, -350.0f, 0.0f);
  public Vector3 boxCenterPosition = Vector3.zero;
  public float Step1BoxDelay = 1.0f;

  InputBehaviour inputManager;
  UIToolkit toolkit;
  UIAbsoluteLayout tutorialLayout;
  UISprite boxSprite;
  UIText text;
  List<int> textIndicies;

  public TutorialManager.TutorialTextRecord[] Step1Text;

  bool inputDoubleTapEvent;

  void Start()
  {
    TestFlightPlugin.RecordCheckpoint("Running tutorial 7");
    // Needed for OnGameResetEvent to be reached by GameUtility broadcasts. The matching
    // unsubscribe is in OnDestroy.
    GameUtility.SubscribeToMessages(gameObject);

    GameplayManager gameManager = GameplayManager.Instance;
    gameManager.TimeoutEnabled = false;
    gameManager.TimerHighlightEnabled = false;

    ScoreManager.Instance.IsTrackingTime = false;

    ScreenManager screenManager = FindObjectOfType(typeof(ScreenManager)) as ScreenManager;
    toolkit = screenManager.HUD;
    text = screenManager.GameplayText;
    inputManager = InputBehaviour.Instance;
    inputManager.Tap.SingleTap += InputFilterEvent;
    inputManager.Tap.DoubleTap += InputFilterDTEvent;
    
    textIndicies = new List<int>();
    tutorialLayout = new UIAbsoluteLayout();

    StartCoroutine("DoTutorial");
  }

  void OnDestroy()
  {
    GameUtility.UnsubscribeFromMessages(gameObject);

    inputManager.Tap.SingleTap -= InputFilterEvent;
    inputManager.Tap.DoubleTap -= InputFilterDTEvent;
  }

  void InputFilterEvent(Vector2 position)
  {
  }
  void InputFilterDTEvent(Vector2 position)
  {
    inputDoubleTapEvent = true;
  }

  void CreateBoxText(TutorialManager.TutorialTextRecord[] boxText, UITextAlignMode align)
  {
    foreach (TutorialManager.TutorialTextRecord text in boxText)
    {
      int x = (int)text.Position.x;
      int y = (int)text.Position.y;
      int z = (int)text.Position.z;
      UITextInstance textInstance = this.text.addTextInstance(text.Text, x, y, text.Scale, z, Color.white, align);
      // The stored indices are the only record of which GameplayText lines belong to this
      // tutorial.
      textIndicies.Add(textInstance.textIndex);
    }
  }

  void DestroyBoxText()
  {
    foreach (int index in textIndicies)
    {
      text.deleteText(index);
    }
    // After the clear, repeated calls find nothing to delete, so a later reset does not remove
    // text twice.
    textIndicies.Clear();
  }

  public void DestroyTutorial()
  {
    StopAllCoroutines();

    DestroyBoxText();
    tutorialLayout.removeChildren(true);
  }

  System.Collections.IEnumerator DoTutorial()
  {
    Debug.Log("Starting tutorial 7");
    /* STEP 1 */
    yield return new WaitForSeconds(Step1BoxDelay);
    boxSprite = UISprite.create(toolkit, "TutorialBox.png", 0, 0, 0);
    boxSprite.centerize();
    tutorialLayout.addChild(boxSprite);
    boxSprite.localPosition = boxCenterPosition;
    CreateBoxText(Step1Text, UITextAlignMode.Center);

    // Reset right before the loop, so only a double tap made while the box is showing ends step 1.
    inputDoubleTapEvent = false;
    while (!inputDoubleTapEvent)
    {
      yield return null;
    }

    /* STEP 2 */
    DestroyBoxText();
    tutorialLayout.removeChildren(true);

    inputManager.SubscribeInputEvents();
    ScoreManager.Instance.IsTrackingTime = true;
    GameplayManager.Instance.TimeoutEnabled = true;
    GameplayManager.Instance.TimerHighlightEnabled = true;
    GlobalsManager.Instance.Tutorial7Complete = true;
  }

  /* process game messages */

  void OnGameResetEvent(OnGameResetEventHandler eventArgs)
  {
    // Ending the coroutine here means a reset never marks Tutorial7Complete and never resubscribes
    // input.
    DestroyTutorial();
  }
}
