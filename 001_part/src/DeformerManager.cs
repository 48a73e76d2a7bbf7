/*
 * Keeps one shared map position on a wrapped grid and pushes it to all shaders as the global
 * "_MapPosition". Rotate-input messages set a target, and Redraw then acts on it. Under touch
 * input it jumps straight to the target plus the scroll delta; otherwise it starts a single
 * RotateSphere coroutine that smooth-damps toward the target. A game-start message centres the
 * position and starts MonitorVisibilities, which periodically toggles IsVisible on each registered
 * non-culled deformer by its wrapped offset. Reset and game-over messages stop that monitor and
 * clear the registered deformers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeformerManager : MonoBehaviour
{
  /// <summary>
  /// Filled through AddDeformer and emptied on reset or game over; MonitorVisibilities walks it on
  /// every tick.
  /// </summary>
  LinkedList<ShadedSphereDeformer> _Deformers;
  /// <summary>
  /// True while a RotateSphere coroutine runs, so Redraw never starts a second one alongside it.
  /// </summary>
  [HideInInspector]
  public bool IsMoving = false;

  public int PieceListCapacity = 1000;
  public float SphereUpdateRate = 0.06666667f;
  public float VisibleUpdateRate = 0.2f;
  /// <summary>
  /// Compared with the squared remaining distance, so the animation ends once the gap is under
  /// about 0.07 units (the square root of 0.005).
  /// </summary>
  public float MinSquaredDistance = 0.005f;
  public float SmoothTime = 0.5f;
  public float SmoothMaxSpeed = 2.0f;

  public static DeformerManager Instance { get; private set; }
  [HideInInspector]
  public Vector3 CurrentPosition { get; private set; }
  [HideInInspector]
  public Vector3 TargetPosition { get; private set; }
  [HideInInspector]
  public Vector2 ScrollPosition { get; private set; }

  #region Unity Methods

  void Awake()
  {
    useGUILayout = false;

    // A second manager destroys its own GameObject and keeps the existing singleton.
    if (Instance != null && Instance != this)
    {
      Debug.LogWarning("Attempting to create DeformerManager when an instance already exists!");
      DestroyObject(gameObject);
      return;
    }

    if (Instance == null)
    {
      Instance = this;
      _Deformers = new LinkedList<ShadedSphereDeformer>();
      GameUtility.SubscribeToMessages(gameObject);
    }
  }

  void Start()
  {
    // Centre of the grid rounded down, for example 25 units per axis gives 12.
    float pos = Mathf.Floor((float)GlobalsManager.Instance.UnitsPerAxis / 2.0f);

    CurrentPosition = new Vector3(pos, pos, 0.0f);
    TargetPosition = new Vector3(pos, pos, 0.0f);

    Shader.SetGlobalVector("_MapPosition", CurrentPosition);
  }

  protected void OnDestroy()
  {
    if (Instance == this)
    {
      Instance = null;
      GameUtility.UnsubscribeFromMessages(gameObject);
    }
  }
  #endregion

  #region Public Methods

  public void AddDeformer(ShadedSphereDeformer deformer)
  {
    _Deformers.AddLast(deformer);
  }

  public void RemoveDeformer(ShadedSphereDeformer deformer)
  {
    _Deformers.Remove(deformer);
  }

  #endregion

  #region IEnumerators

  IEnumerator MonitorVisibilities()
  {
    float extents = GlobalsManager.Instance.UnitsPerAxis;

    while (gameObject.active)
    {
      // Reduces the position into one grid period; % keeps the sign of negative coordinates, which
      // Wrap then corrects.
      Vector3 WrappedPosition = new Vector3(CurrentPosition.x % extents, CurrentPosition.y % extents);

      foreach (ShadedSphereDeformer controller in _Deformers)
      {
        if (!controller.IsCulled)
        {
          float dY = Wrap(controller.Extents.y - WrappedPosition.y);
          float dX = Wrap(controller.Extents.x - WrappedPosition.x);

          // A deformer counts as visible when its wrapped offset is within ±10 on x and ±9 on y,
          // with the bounds included.
          if (dY > 9f || dY < -9f || dX > 10f || dX < -10f)
          {
            if (controller.IsVisible)
            {
              controller.IsVisible = false;
            }
          }
          else
          {
            if (!controller.IsVisible)
            {
              controller.IsVisible = true;
            }
          }
        }
      }

      yield return new WaitForSeconds(VisibleUpdateRate);
    }
  }

  IEnumerator RotateSphere()
  {
    Vector3 velocity = Vector3.zero;
    Vector3 dist;

    do
    {
      CurrentPosition = Vector3.SmoothDamp(CurrentPosition, TargetPosition, ref velocity, SmoothTime, SmoothMaxSpeed, Time.deltaTime);
      Shader.SetGlobalVector("_MapPosition", CurrentPosition);

      yield return new WaitForSeconds(SphereUpdateRate);

      // Measured after the wait, so each pass applies at least one damping step before checking.
      dist = TargetPosition - CurrentPosition;
    } while (dist.sqrMagnitude > MinSquaredDistance);

    // Snaps exactly onto the target with z zeroed so that the last small gap is closed.
    CurrentPosition = new Vector3(TargetPosition.x, TargetPosition.y, 0.0f);
    Shader.SetGlobalVector("_MapPosition", CurrentPosition);

    // Cleared only here, which lets the next Redraw start a new animation.
    IsMoving = false;
  }

  #endregion

  #region Scrolling Methods

  public void RotateSphereTouch()
  {
    // The shader gets the target plus the scroll delta, while CurrentPosition stores the target
    // without it, so visibility checks ignore the scroll.
    Vector3 pos = TargetPosition + new Vector3(ScrollPosition.x, ScrollPosition.y, 0.0f);

    CurrentPosition = TargetPosition;
    Shader.SetGlobalVector("_MapPosition", pos);
  }

  #endregion

  /// <summary>
  /// Shifts by whole UnitsPerAxis until the value lies within ±half of it; with 25 units, 20
  /// becomes -5 and -14 becomes 11.
  /// </summary>
  public float Wrap(float val)
  {
    while (val > GlobalsManager.Instance.UnitsPerAxis / 2.0f)
    {
      val -= GlobalsManager.Instance.UnitsPerAxis;
    }

    while (val < -1.0f * (GlobalsManager.Instance.UnitsPerAxis / 2.0f))
    {
      val += GlobalsManager.Instance.UnitsPerAxis;
    }

    return val;
  }

  public void Redraw()
  {
    if (GlobalsManager.Instance.UseTouchInput)
    {
      RotateSphereTouch();
    }
    else if (!IsMoving)
    {
      // Set before the coroutine starts, so a Redraw arriving during the animation is ignored.
      IsMoving = true;
      StartCoroutine(RotateSphere());
    }
  }

  #region Message Handlers

  void OnInputRotateEvent(OnInputRotateEventHandler eventArgs)
  {
    TargetPosition = new Vector3(eventArgs.positionX, eventArgs.positionY, 0.0f);
    ScrollPosition = eventArgs.ScrollDelta;

    Redraw();
  }

  void OnGameStartEvent(OnGameStartHandler eventArgs)
  {
    float pos = Mathf.Floor((float)GlobalsManager.Instance.UnitsPerAxis / 2.0f);

    CurrentPosition = new Vector3(pos, pos, 0.0f);
    TargetPosition = new Vector3(pos, pos, 0.0f);
    ScrollPosition = Vector2.zero;

    // Started by name so that the reset and game-over handlers can stop it by the same name.
    StartCoroutine("MonitorVisibilities");

    Redraw();
  }

  void OnGameResetEvent(OnGameResetEventHandler eventArgs)
  {
    StopCoroutine("MonitorVisibilities");
    _Deformers.Clear();
  }

  void OnGameOverEvent(OnGameOverHandler eventArgs)
  {
    StopCoroutine("MonitorVisibilities");
    _Deformers.Clear();
  }

  #endregion
}
