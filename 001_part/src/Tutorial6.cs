/*
 * Runs a one-step tutorial. Start turns off the gameplay timeout, the timer highlight and score
 * time tracking, hooks tap input and starts the DoTutorial coroutine. After Step1BoxDelay seconds
 * the coroutine shows a centred box sprite with the Step1Text lines and waits frame by frame until
 * a double tap sets inputDoubleTapEvent. It then removes the box and text, calls
 * SubscribeInputEvents to undo the UnsubscribeInputEvents that TutorialManager called before
 * creating this object, turns the timers back on and sets Tutorial6Complete. A game reset stops
 * the coroutine before those last steps can run.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tutorial6 : MonoBehaviour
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
    TestFlightPlugin.RecordCheckpoint("Running tutorial 6");
    // Registers this object for GameUtility broadcasts so that OnGameResetEvent is delivered.
    // OnDestroy removes it again.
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
      // Keeps each text index so that DestroyBoxText can delete exactly the lines this tutorial
      // added.
      textIndicies.Add(textInstance.textIndex);
    }
  }

  void DestroyBoxText()
  {
    foreach (int index in textIndicies)
    {
      text.deleteText(index);
    }
    // Clearing the list makes a second call, from a reset after step 2 for example, do nothing
    // rather than delete the same indices again.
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
    Debug.Log("Starting tutorial 6");
    /* STEP 1 */
    yield return new WaitForSeconds(Step1BoxDelay);
    boxSprite = UISprite.create(toolkit, "TutorialBox.png", 0, 0, 0);
    boxSprite.centerize();
    tutorialLayout.addChild(boxSprite);
    boxSprite.localPosition = boxCenterPosition;
    CreateBoxText(Step1Text, UITextAlignMode.Center);

    // Cleared just before waiting so that a double tap during the opening delay does not skip the
    // box.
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
    GlobalsManager.Instance.Tutorial6Complete = true;
  }

  /* process game messages */

  void OnGameResetEvent(OnGameResetEventHandler eventArgs)
  {
    // StopAllCoroutines here ends DoTutorial mid-wait, so input resubscription, the timer flags
    // and Tutorial6Complete are left untouched.
    DestroyTutorial();
  }
}
