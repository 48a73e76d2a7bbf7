/*
 * Rotates this transform about Axis by RotateRate degrees every UpdateRate seconds, starting at
 * once when TriggerOnEvent is None, or else on the first matching score event.
 */
using UnityEngine;

public class RotateController : MonoBehaviour 
{
    public ScoreEvent TriggerOnEvent;
    public bool Triggered;

    public float UpdateRate = 1.0f / 15.0f;
    public float RotateRate = 1.0f;
    public Vector3 Axis = Vector3.forward;
    public Space Frame = Space.Self;

    private Transform cachedTransform;

    void Awake()
    {
        GameUtility.SubscribeToMessages(gameObject);
    }

    void Start()
    {
        cachedTransform = transform;
        // None means no trigger is needed, so rotation begins in Start.
        if (TriggerOnEvent == ScoreEvent.None)
        {
            Triggered = true;
            StartRotation();
        }
    }

    void OnDestroy()
    {
        GameUtility.UnsubscribeFromMessages(gameObject);
    }

    void StartRotation()
    {
        StartCoroutine(DoRotation());
    }

    System.Collections.IEnumerator DoRotation()
    {
        // Loops while Triggered stays set; clearing it ends the coroutine, and a later matching
        // event can then restart it.
        while (Triggered)
        {
            cachedTransform.Rotate(Axis * RotateRate, Frame);
            yield return new WaitForSeconds(UpdateRate);
        }
    }

    void OnScoreEvent(OnScoreEventHandler eventArgs)
    {
        if (!Triggered && eventArgs.ScoreEvent == TriggerOnEvent)
        {
            Triggered = true;
            StartRotation();
        }
    }
}
