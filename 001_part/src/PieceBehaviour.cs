using UnityEngine;
using System.Collections;
using Levels;

/// <summary>
/// A piece on the map: its shape, its place (the cell and layer its ShadedSphereDeformer holds) and
/// its life. Kill and Explode mark it dying at once; after the delay it broadcasts OnPieceKilledEvent
/// with its shape, position and drop type, and MapManager takes it off the map, lets what it held
/// fall and returns it to the PieceFactory pool.
/// </summary>
public class PieceBehaviour : MonoBehaviour
{
  public EPieces Shape;

  [HideInInspector]
  public bool IsInCombo;
  [HideInInspector]
  public bool IsExploding;

  private ShadedSphereDeformer deformer;

  public bool IsDying { get; private set; }

  private ShadedSphereDeformer Deformer
  {
    get
    {
      if (deformer == null)
      {
        deformer = GetComponent<ShadedSphereDeformer>();
      }
      return deformer;
    }
  }

  /// <summary>
  /// The root cell, as given to the deformer and so unwrapped in rawX and rawY, and the layer in Z.
  /// </summary>
  public MapPoint Position
  {
    get
    {
      Vector3 extents = Deformer.Extents;
      return new MapPoint((int)extents.x, (int)extents.y, (int)extents.z);
    }
  }

  /// <summary>
  /// Neither falling into its layer nor dying.
  /// </summary>
  public bool IsStable
  {
    get { return !IsDying && !Deformer.IsDropping; }
  }

  /// <summary>
  /// A piece taken from the pool starts alive again.
  /// </summary>
  private void OnEnable()
  {
    IsDying = false;
    IsExploding = false;
    IsInCombo = false;
  }

  public void Kill(float delay, DropType dropType)
  {
    IsDying = true;
    StartCoroutine(DoKill(delay, dropType));
  }

  public void Explode(float delay, DropType dropType)
  {
    IsExploding = true;
    Kill(delay, dropType);
  }

  private IEnumerator DoKill(float delay, DropType dropType)
  {
    // With no delay the piece is gone before Kill returns.
    if (delay > 0f)
    {
      yield return new WaitForSeconds(delay);
    }
    GameUtility.BroadcastMessage(OnPieceKilledHandler.EventName, new OnPieceKilledHandler(gameObject, Shape, Position, dropType));
  }
}
