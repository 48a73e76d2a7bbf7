/*
 * Keeps a single TutorialManager and creates at most one tutorial object at a time. Awake keeps
 * the first instance, destroys later duplicates and subscribes the survivor to GameUtility
 * broadcasts. When OnLoadTutorialEvent arrives it destroys any current tutorial object. Then, if
 * the requested tutorial is not None and its GlobalsManager completion flag is unset, it
 * unsubscribes input events and instantiates the prefab mapped to that tutorial. The created
 * tutorial, for example Tutorial6 or Tutorial7, resubscribes input and sets its completion flag
 * when it finishes.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
  public GameObject Tutorial1Resource;
  public GameObject Tutorial2Resource;
  public GameObject Tutorial3Resource;
  public GameObject Tutorial4Resource;
  public GameObject Tutorial5Resource;
  public GameObject Tutorial6Resource;
  public GameObject Tutorial7Resource;  
  /// <summary>
  /// The instantiated tutorial object, kept so that the next load can destroy it. ActiveTutorial
  /// holds the enum value for the same tutorial.
  /// </summary>
  private GameObject activeTutorial;

  [HideInInspector]
  public Levels.ETutorials ActiveTutorial;

  [System.Serializable]
  public class TutorialTextRecord
  {
    public string Text;
    public float Scale = 1.0f;
    public Vector3 Position = Vector3.zero;
  }

  public static TutorialManager Instance { get; private set; }

  void Awake()
  {
    // Comparing against this lets the first instance survive a repeated Awake. Any other object is
    // destroyed before it subscribes.
    if (Instance != null && Instance != this)
    {
      Debug.LogWarning("Attempting to create ScoreManager when an instance already exists!");
      GameObject.Destroy(gameObject);
      return;
    }

    Instance = this;
    GameUtility.SubscribeToMessages(gameObject);
  }
  void OnDestroy()
  {
    // Only the registered instance unsubscribes, because a destroyed duplicate returned before
    // subscribing.
    if (Instance == this)
    {
      GameUtility.UnsubscribeFromMessages(gameObject);
    }
  }

  /// <summary>
  /// Maps each tutorial enum value to its prefab field. None and any unlisted value return null, so
  /// no object is created.
  /// </summary>
  GameObject GetTutorialResourceName(Levels.ETutorials tutorial)
  {
    switch (tutorial)
    {
      case Levels.ETutorials.TutorialResize:
        return Tutorial1Resource;
      case Levels.ETutorials.TutorialMove:
        return Tutorial2Resource;
      case Levels.ETutorials.TutorialCombo:
        return Tutorial3Resource;
      case Levels.ETutorials.TutorialSpherical:
        return Tutorial4Resource;
      case Levels.ETutorials.TutorialParTime:
        return Tutorial5Resource;
      case Levels.ETutorials.TutorialFrozen:
        return Tutorial6Resource;
      case Levels.ETutorials.TutorialMultiblock:
        return Tutorial7Resource;
      default:
        return null;
    }
  }

  /// <summary>
  /// Reads the matching GlobalsManager flag. Unlisted values, None included, count as not
  /// completed.
  /// </summary>
  public static bool GetTutorialCompleted(Levels.ETutorials tutorial)
  {
    switch (tutorial)
    {
      case Levels.ETutorials.TutorialResize:
        return GlobalsManager.Instance.Tutorial1Complete;
      case Levels.ETutorials.TutorialMove:
        return GlobalsManager.Instance.Tutorial2Complete;
      case Levels.ETutorials.TutorialCombo:
        return GlobalsManager.Instance.Tutorial3Complete;
      case Levels.ETutorials.TutorialSpherical:
        return GlobalsManager.Instance.Tutorial4Complete;
      case Levels.ETutorials.TutorialParTime:
        return GlobalsManager.Instance.Tutorial5Complete;
      case Levels.ETutorials.TutorialFrozen:
        return GlobalsManager.Instance.Tutorial6Complete;
        case Levels.ETutorials.TutorialMultiblock:
        return GlobalsManager.Instance.Tutorial7Complete;
      default:
        return false;
    }
  }

  /* process game messages */

  void OnLoadTutorialEvent(OnLoadTutorialEventHandler eventArgs)
  {
    // Reset first, so ActiveTutorial stays None whenever nothing ends up being created.
    ActiveTutorial = Levels.ETutorials.None;
    if (activeTutorial != null)
    {
      Destroy(activeTutorial);
      activeTutorial = null;
    }

    Levels.ETutorials tutorial = eventArgs.Tutorial;
    if (tutorial != Levels.ETutorials.None && !GetTutorialCompleted(tutorial))
    {
      InputBehaviour.Instance.UnsubscribeInputEvents();

      // A prefab field left empty gives null, and ActiveTutorial then stays None.
      GameObject asset = GetTutorialResourceName(tutorial);
      if (asset != null)
      {
        Debug.Log("Loading tutorial " + tutorial.ToString("G"));
        activeTutorial = Instantiate(asset) as GameObject;
        ActiveTutorial = tutorial;
      }
    }
  }
}
