using UnityEngine;

/// <summary>
/// Holds one frame's texture offset in UV units, with V counted from the bottom.
/// </summary>
public class UVSet 
{
    public float U;		// U offset for frame
    public float V;		// V offset for frame

    public UVSet()
    {
    }

    public UVSet(float u, float v)
    {
        U = u;
        V = v;
    }
}
