/*
 * A mutable pair of integers; the parameterless constructor leaves X and Y at zero.
 */
using UnityEngine;

public class Point2D
{
  public int X;
  public int Y;

  public Point2D()
  {
  }

  public Point2D(int x, int y)
  {
    X = x;
    Y = y;
  }
}
