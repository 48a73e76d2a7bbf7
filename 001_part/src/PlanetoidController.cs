/*
 * Slides the object between a shown and a hidden local position with SmoothDamp; each Show or Hide
 * cancels the running move first, so only one target is pursued.
 */
using UnityEngine;
using System.Collections;

public class PlanetoidController : MonoBehaviour
{
    public float SnapThreshold = 0.01f;
    public float DampSpeed = 0.1f;
    public Vector3 HidePosition = new Vector3(-1024.0f, 0.0f, 0.0f);
    public Vector3 ShowPosition = Vector3.zero;

    public void Show()
    {
        StopAllCoroutines();
        StartCoroutine(MoveToPosition(ShowPosition));
    }

    public void Hide()
    {
        StopAllCoroutines();
        StartCoroutine(MoveToPosition(HidePosition));
    }

    private IEnumerator MoveToPosition(Vector3 target)
    {
        Vector3 currentVelocity = Vector3.zero;
        // Only the x distance decides when to stop, so y and z land exactly on the target only
        // through the final assignment.
        while (Mathf.Abs(transform.localPosition.x - target.x) > SnapThreshold)
        {
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref currentVelocity, DampSpeed);
            yield return null;
        }
        transform.localPosition = target;
    }
}
