/*
 * Holds a grid coordinate whose X and Y are wrapped into 0 to UnitsPerAxis-1, while rawX and rawY
 * keep the values exactly as given and Z is stored without wrapping. Setting X or Y updates both
 * the raw and the wrapped copy, and equality and hashing look only at the wrapped X and Y.
 */
using UnityEngine;

public class MapPoint
{
  private int _x;
  private int _y;

  /// <summary>
  /// Sets every field to zero directly without calling WrapPoint, so unlike the other constructors
  /// it does not read GlobalsManager.Instance.
  /// </summary>
  public MapPoint()
  {
    _x = this._y = 0;
    this.rawX = rawY = 0;
  }

  public MapPoint(int x, int y)
  {
    this.rawX = x;
    this.rawY = y;
    this._x = WrapPoint(x);
    this._y = WrapPoint(y);
    this.Z = 0;
  }

  public MapPoint(int x, int y, int z)
  {
    this.rawX = x;
    this.rawY = y;
    this._x = WrapPoint(x);
    this._y = WrapPoint(y);
    this.Z = z;
  }

  public int rawX {get; private set;}
  public int rawY {get; private set;}
  
  public int X
  {
    get
    {
      return _x;
    }
    set
    {
      rawX = value;
      _x = WrapPoint(value);
    }
  }

  public int Y
  {
    get
    {
      return _y;
    }
    set
    {
      rawY = value;
      _y = WrapPoint(value);
    }
  }

  public int Z {get; set;}

  //slculates a safe value, to prevent sending negative values out
  public static int WrapPoint(int i)
  {
    int maxIndex = GlobalsManager.Instance.UnitsPerAxis;
    return WrapPoint(i, maxIndex);
  }

  /// <summary>
  /// C# % keeps the sign of the dividend, so a negative remainder is shifted up by maxIndex: with
  /// maxIndex 10, -3 gives 7 and 13 gives 3. A maxIndex of zero throws DivideByZeroException.
  /// </summary>
  public static int WrapPoint(int i, int maxIndex)
  {
    int val = i % maxIndex;
    return (val >= 0) ? val : maxIndex + val;
  }

  /// <summary>
  /// Points that differ only in Z or in their raw values compare equal, for example (3,4,0) and
  /// (13,4,9) when UnitsPerAxis is 10.
  /// </summary>
  public override bool Equals(object obj)
  {
    MapPoint other = obj as MapPoint;
    return other != null && X == other.X && Y == other.Y;
  }

  //Basic points can have equality statements, not sure if this is a gain
  public virtual bool Equals(int x, int y)
  {
    return X == x && Y == y;
  }

  /// <summary>
  /// Built from the same wrapped X and Y that Equals compares, so points that are equal always get
  /// the same hash.
  /// </summary>
  public override int GetHashCode()
  {
    return X + Y * 133;
  }

  public override string ToString()
  {
    return string.Format("[{0},{1},{2}]", X, Y, Z);
  }
}
