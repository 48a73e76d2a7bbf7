using UnityEngine;

/// <summary>
/// Turns a drag into sphere rotation. While the finger moves, Rotate gets each move in map cells
/// (PixelsPerCell screen pixels to a cell). After release the move carries on at the release speed
/// and slows down over MomentumSmoothTime, raising RotateMomentum and Rotate on every frame, then
/// RotationFinished once it is slower than MinMomentumSpeed cells a second. Setting Hit, as a
/// blocked move does, stops it at once. A touch that never moves turns nothing.
/// </summary>
[System.Serializable]
public class SmoothScrollFilter : IInputFilter
{
  public float PixelsPerCell = 40.0f;
  public float MomentumSmoothTime = 0.2f;
  public float MinMomentumSpeed = 3.0f;

  private bool _Enabled = false;
  private bool touching = false;
  private bool moved = false;
  private bool coasting = false;
  private Vector2 velocity = Vector2.zero;
  private Vector3 slowdown = Vector3.zero;

  public event OnRotateEventHandler Rotate;
  public event OnRotateMomentumEventHandler RotateMomentum;
  public event OnRotationFinishedEventHandler RotationFinished;

  public bool Hit { get; set; }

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
    moved = false;
    coasting = false;
    velocity = Vector2.zero;
    slowdown = Vector3.zero;
    Hit = false;
  }

  /// <summary>
  /// Returns true on the frames it rotates.
  /// </summary>
  public bool Update(GenericTouch touch, float deltaTime)
  {
    if (!_Enabled) {
      return false;
    }

    if (touch != null) {
      if (touch.phase == TouchPhase.Began) {
        Reset();
        touching = true;
        return false;
      }
      if (!touching) {
        return false;
      }
      if (touch.phase == TouchPhase.Moved) {
        moved = true;
        Vector2 move = touch.deltaPosition / PixelsPerCell;
        velocity = deltaTime > 0f ? move / deltaTime : Vector2.zero;
        if (Rotate != null) {
          Rotate(move);
        }
        return true;
      }
      if (touch.phase == TouchPhase.Stationary) {
        velocity = Vector2.zero;
        return false;
      }

      // Released: carry on if it was still moving
      touching = false;
      if (!moved) {
        return false;
      }
      coasting = !Hit && velocity.magnitude > MinMomentumSpeed;
      if (!coasting) {
        Finish();
      }
      return false;
    }

    if (!coasting) {
      return false;
    }
    velocity = Vector3.SmoothDamp(velocity, Vector3.zero, ref slowdown, MomentumSmoothTime, float.PositiveInfinity, deltaTime);
    if (Hit || velocity.magnitude <= MinMomentumSpeed) {
      Finish();
      return false;
    }
    if (RotateMomentum != null) {
      RotateMomentum();
    }
    if (Rotate != null) {
      Rotate(velocity * deltaTime);
    }
    return true;
  }

  private void Finish()
  {
    coasting = false;
    velocity = Vector2.zero;
    Hit = false;
    if (RotationFinished != null) {
      RotationFinished();
    }
  }
}
