/*
 * Raises x to the power log(BiasValue)/log(0.5), so GetValue(0.5) returns BiasValue, and the
 * default of 0.5 gives exponent 1, which leaves x unchanged.
 */
using System;
using UnityEngine;

[Serializable]
public class KPBias
{
  public float BiasValue;

  public KPBias()
  {
    BiasValue = 0.5f;
  }

  public float GetValue(float x)
  {
    float exponent = Mathf.Log(BiasValue) / Mathf.Log(0.5f);
    return Mathf.Pow(x, exponent);
  }
}
