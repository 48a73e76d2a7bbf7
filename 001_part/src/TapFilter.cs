using UnityEngine;

/// <summary>
/// Turns one stream of touches into single, double or triple tap events; a sequence ends when the
/// gap after a release passes MaxTimeBetweenTouch or the count passes MaxTaps.
/// </summary>
[System.Serializable]
public class TapFilter : IInputFilter {

    private float TouchTime = 0f;
    private float TouchWaitTime = 0f;
    private float TouchMaxDistance = 0f;
    private float ResetTime = 0f;
    private bool TapStarted = false;
    private Vector2 TouchStartPos = Vector2.zero;
    private bool _Enabled = false;

    public float MinTimeForTouch = 0.01f;
    public float MaxTimeForTouch = 0.19f;
    public float MinTimeBetweenTouch = 0.01f;
    public float MaxTimeBetweenTouch = 0.2f;
    public float MaxTapDistance = 20.0f;
    public int MaxTaps = 3;
    public float ResetTimeout = 0.2f;

    public event TapEventHandler SingleTap;
    public event TapEventHandler DoubleTap;
    public event TapEventHandler TripleTap;

    public int Taps {
        get;
        private set;
    }
    /// <summary>
    /// Enabling always clears any half-finished sequence, so stale taps from before a disable never
    /// count.
    /// </summary>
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

    public TapFilter()
    {
        Taps = 0;
    }

    public void Reset()
    {
        Taps = 0;
        TouchStartPos = Vector2.zero;
        TouchTime = 0f;
        TouchWaitTime = 0f;
        TouchMaxDistance = 0f;
        ResetTime = 0f;
        TapStarted = false;
    }

    /// <summary>
    /// Returns true only on the frame a tap sequence is finished and dispatched, which callers use
    /// to mark input as consumed.
    /// </summary>
    public bool Update(GenericTouch touch, float deltaTime)
    {
        if (!_Enabled) {
            return false;
        }


        // tap sequence should auto reset if there hasnt been a touch recently
        ResetTime += Time.deltaTime;
        // A new press only starts a tap once ResetTimeout has passed; ResetTime is zeroed only by
        // Reset, so after the first sequence this gate stays open until the next Reset.
        if (ResetTime >= ResetTimeout && touch != null && touch.phase == TouchPhase.Began)
        {
            // initial touch - record position and time
            TapStarted = true;
            TouchTime = 0f;
            TouchMaxDistance = 0f;
            TouchStartPos = touch.position;
        }
            // check if touch after initial touch
        else if (TapStarted && touch != null && (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary))
        {
            // stationary touch, update touch time and distance
            TouchTime += deltaTime;
            float dist = Vector2.Distance(TouchStartPos, touch.position);
            TouchMaxDistance = Mathf.Max(dist, TouchMaxDistance);

        } 

        else if (TapStarted && touch != null && touch.phase == TouchPhase.Ended)
        {
            // released after initial press, check that touch time and movement is within constraints
            TapStarted = false;

            // The release frame's time is added before the check, so a press-and-release across
            // two frames still reaches MinTimeForTouch.
            TouchTime += deltaTime;

            // if touch time and distance are within the tap constraints, increment taps
            if (TouchTime >= MinTimeForTouch && TouchTime <= MaxTimeForTouch && TouchMaxDistance <= MaxTapDistance)
            {
                Taps++;
            }

            TouchWaitTime = 0f;
        }

        // if there is no touch wait for touch time to exceed the minimum in order to complete a tap
        else if (!TapStarted)
        {
            // Also runs while no finger is down (touch is null), so the gap after the last release
            // keeps growing.
            TouchWaitTime += deltaTime;
        }

        // if a situation occurs where we have exceeded the maximum time between touches or we have reached 
        // more than the maximum taps, determined that the tap sequence is done
        if (Taps > 0 && (TouchWaitTime > MaxTimeBetweenTouch || Taps > MaxTaps))
        {
            if (Taps == 1 && SingleTap != null)
            {
                // Every event reports the start position of the last press, not the first.
                SingleTap(TouchStartPos);
            }
            else if (Taps == 2 && DoubleTap != null)
            {
                DoubleTap(TouchStartPos);
            }
            else if (Taps >= 3 && TripleTap != null)
            {
                TripleTap(TouchStartPos);
            }

            // Reset runs even when no handler is subscribed, so an unhandled count is dropped
            // rather than carried into the next sequence.
            Reset();
            return true;
        }
        return false;
    }
}
