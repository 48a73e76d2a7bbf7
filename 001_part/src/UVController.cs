/*
 * Applies a fixed texture offset, with Y negated, to this object's own material at start.
 */
using UnityEngine;

public class UVController : MonoBehaviour 
{
    public Vector2 UVOffset = Vector2.zero;

	void Start () 
    {
        Vector2 targetOffset = new Vector2(UVOffset.x, -UVOffset.y);
        renderer.material.mainTextureOffset = targetOffset;
	}
}
