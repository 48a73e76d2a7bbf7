/*
 * Serializable coefficients for a·x² + b·x + c, all zero until they are set in the Inspector or in
 * code.
 */
using System;
using UnityEngine;

[Serializable]
public class Quadratic
{
  public float CoeffA;
  public float CoeffB;
  public float CoeffC;

  public Quadratic()
  {
  }

  public float GetValue(float x)
  {
    return CoeffA*x*x + CoeffB*x + CoeffC;
  }
}
