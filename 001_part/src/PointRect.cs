/*
 * An integer rectangle given by its four edges, with public mutable fields and a copy constructor.
 */
using UnityEngine;

public class PointRect
{
  public int Top;
  public int Bottom;
  public int Left;
  public int Right;

  public PointRect()
  {
  }

  public PointRect(int top, int bottom, int left, int right)
  {
    Top = top;
    Bottom = bottom;
    Left = left;
    Right = right;
  }

  public PointRect(PointRect pointRect)
  {
    Top = pointRect.Top;
    Bottom = pointRect.Bottom;
    Left = pointRect.Left;
    Right = pointRect.Right;
  }

  public Point2D Center
  {
    get
    {
      // Integer division rounds the half-size toward zero: Left 1 and Right 4 give x = 3/2 + 1 =
      // 2. Top 0 and Bottom 5 give y = 2.
      int y = ((Bottom - Top) / 2) + Top;
      int x = ((Right - Left) / 2) + Left;
      return new Point2D(x, y);
    }
  }
}
