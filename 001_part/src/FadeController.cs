/*
 * Fades this object's material alpha from StartAlpha to EndAlpha once a matching score event
 * arrives, stepping by FadeRate every UpdateRate seconds; while Triggered stays set, it fires at
 * most once.
 */
using UnityEngine;

public class FadeController : MonoBehaviour 
{
    public ScoreEvent TriggerOnEvent;
    public bool Triggered;

    public float UpdateRate = 1.0f / 15.0f;
    public float FadeRate = 1.0f / 15.0f;
    public float StartAlpha = 0.0f;
    public float EndAlpha = 1.0f;

    private float currentAlpha;
    private Material material;

    void Awake()
    {
        GameUtility.SubscribeToMessages(gameObject);
    }

    void Start()
    {
        // renderer.material gives this object its own material instance, so the fade leaves other
        // objects sharing it unchanged.
        material = renderer.material;
        material.color = new Color(1.0f, 1.0f, 1.0f, StartAlpha);
    }

    void OnDestroy()
    {
        GameUtility.UnsubscribeFromMessages(gameObject);
    }

    void StartFade()
    {
        StartCoroutine(DoFade());
    }

    System.Collections.IEnumerator DoFade()
    {
        while (currentAlpha < EndAlpha)
        {
            // The defaults take 15 steps of 1/15 s each, about one second from 0 to 1.
            currentAlpha += FadeRate;
            currentAlpha = Mathf.Clamp(currentAlpha, StartAlpha, EndAlpha);
            material.color = new Color(1.0f, 1.0f, 1.0f, currentAlpha);
            yield return new WaitForSeconds(UpdateRate);
        }
    }

    void OnScoreEvent(OnScoreEventHandler eventArgs)
    {
        if (!Triggered && eventArgs.ScoreEvent == TriggerOnEvent)
        {
            Triggered = true;
            // Restarting from StartAlpha keeps the fade's clamp range valid.
            currentAlpha = StartAlpha;
            StartFade();
        }
    }
}
