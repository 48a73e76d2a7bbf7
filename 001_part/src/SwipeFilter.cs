using UnityEngine;

/// <summary>
/// Turns a drag into swipe events: SwipeStarted once the touch is MinSwipeDistance from where it
/// began, then SwipeUpdate with the whole move since the touch began on every frame the finger is
/// down, and SwipeEnded on release. A touch that never goes that far raises nothing, so it can still
/// be a tap.
/// </summary>
[System.Serializable]
public class SwipeFilter : IInputFilter
{
  public float MinSwipeDistance = 10.0f;

  private bool _Enabled = false;
  private bool touching = false;
  private bool swiping = false;
  private Vector2 startPosition = Vector2.zero;

  public event OnSwipeStartEventHandler SwipeStarted;
  public event OnSwipeUpdateEventHandler SwipeUpdate;
  public event OnSwipeEndedEventHandler SwipeEnded;

  public bool Enabled {
    get {
      return _Enabled;
    }
    set {
      _Enabled = value;
      if (value) {
        Reset();
      }
    }
  }

  public void Reset()
  {
    touching = false;
    swiping = false;
    startPosition = Vector2.zero;
  }

  /// <summary>
  /// Returns true while the touch is a swipe, and on the frame it ends.
  /// </summary>
  public bool Update(GenericTouch touch, float deltaTime)
  {
    if (!_Enabled || touch == null) {
      return false;
    }

    if (touch.phase == TouchPhase.Began) {
      touching = true;
      swiping = false;
      startPosition = touch.position;
      return false;
    }

    if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
      if (!touching) {
        return false;
      }
      Vector2 delta = touch.position - startPosition;
      if (!swiping && delta.magnitude >= MinSwipeDistance) {
        swiping = true;
        if (SwipeStarted != null) {
          SwipeStarted();
        }
      }
      if (swiping && SwipeUpdate != null) {
        SwipeUpdate(delta);
      }
      return swiping;
    }

    // Ended or cancelled
    bool wasSwiping = swiping;
    Reset();
    if (wasSwiping && SwipeEnded != null) {
      SwipeEnded();
    }
    return wasSwiping;
  }
}
