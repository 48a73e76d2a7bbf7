using UnityEngine;
using System.Collections;

/// <summary>
/// Puts a piece, a shadow or a magnet preview on the sphere. Extents holds its map cell in x and y
/// and its layer in z; its world position follows from CalculateDeformedPosition. It hides a piece
/// that is culled or out of view, lets a piece fall into its layer and reports the landing, and
/// fades previews in and out.
/// </summary>
public class ShadedSphereDeformer : MonoBehaviour
{
  /// <summary>
  /// Sphere radius added by each layer above the core.
  /// </summary>
  public const float LayerHeight = 0.25f;
  public float DropTime = 0.25f;
  public float DropHeight = 2.0f;

  private bool culled = false;
  private bool visible = true;
  private float alpha = 1.0f;
  private DropType dropType;
  private float blendTime;
  private float blendAlpha;
  private bool killAfterBlend;

  public Vector3 Extents { get; private set; }

  public bool IsDropping { get; private set; }

  public bool IsCulled
  {
    get { return culled; }
    set
    {
      culled = value;
      UpdateRenderer();
    }
  }

  public bool IsVisible
  {
    get { return visible; }
    set
    {
      visible = value;
      UpdateRenderer();
    }
  }

  /// <summary>
  /// The world position of a map cell and layer on the sphere as it is turned now: the cell under
  /// the view centre is on top, and each cell is 1 / UnitsPerAxis of a turn from the next.
  /// </summary>
  public static Vector3 CalculateDeformedPosition(float x, float y, float z)
  {
    GlobalsManager globals = GlobalsManager.Instance;
    Vector3 view = DeformerManager.Instance != null ? DeformerManager.Instance.CurrentPosition : Vector3.zero;
    float radius = globals.FirstLayerRadius + z * LayerHeight;
    float a = (x - view.x) * 2.0f * Mathf.PI / globals.UnitsPerAxis;
    float b = (y - view.y) * 2.0f * Mathf.PI / globals.UnitsPerAxis;
    return new Vector3(radius * Mathf.Sin(a) * Mathf.Cos(b), radius * Mathf.Cos(a) * Mathf.Cos(b), radius * Mathf.Sin(b));
  }

  /// <summary>
  /// A piece taken from the pool is not falling.
  /// </summary>
  private void OnEnable()
  {
    IsDropping = false;
  }

  public void SetObjectPosition(int x, int y, float z)
  {
    Extents = new Vector3(x, y, z);
    transform.position = CalculateDeformedPosition(x, y, z);
  }

  /// <summary>
  /// Falls from DropHeight layers above its layer for DropTime, then broadcasts OnPieceDropEvent
  /// with the drop type; the piece is not stable meanwhile.
  /// </summary>
  public void StartDrop(DropType type)
  {
    dropType = type;
    IsDropping = true;
    StopCoroutine("DoDrop");
    StartCoroutine("DoDrop");
  }

  private IEnumerator DoDrop()
  {
    Vector3 target = Extents;
    for (float fallen = 0.0f; fallen < DropTime; fallen += Time.deltaTime)
    {
      transform.position = CalculateDeformedPosition(target.x, target.y, target.z + DropHeight * (1.0f - fallen / DropTime));
      yield return null;
    }
    transform.position = CalculateDeformedPosition(target.x, target.y, target.z);
    IsDropping = false;
    GameUtility.BroadcastMessage(OnPieceDropEventHandler.EventName, new OnPieceDropEventHandler(gameObject, dropType));
  }

  public void BringToLife(float time, float targetAlpha)
  {
    BlendToAlpha(time, targetAlpha, true, false);
  }

  public void BlendToAlpha(float time, float targetAlpha)
  {
    BlendToAlpha(time, targetAlpha, true, false);
  }

  /// <summary>
  /// Fades to targetAlpha over time, from transparent when fromZero is set, and removes the object
  /// at the end when kill is set.
  /// </summary>
  public void BlendToAlpha(float time, float targetAlpha, bool fromZero, bool kill)
  {
    if (fromZero)
    {
      SetAlpha(0.0f);
    }
    blendTime = time;
    blendAlpha = targetAlpha;
    killAfterBlend = kill;
    StopCoroutine("DoBlend");
    StartCoroutine("DoBlend");
  }

  public void Kill(float time)
  {
    BlendToAlpha(time, 0.0f, false, true);
  }

  private IEnumerator DoBlend()
  {
    float start = alpha;
    for (float elapsed = 0.0f; elapsed < blendTime; elapsed += Time.deltaTime)
    {
      SetAlpha(Mathf.Lerp(start, blendAlpha, elapsed / blendTime));
      yield return null;
    }
    SetAlpha(blendAlpha);
    if (killAfterBlend)
    {
      Destroy(gameObject);
    }
  }

  private void SetAlpha(float value)
  {
    alpha = value;
    Renderer drawn = renderer;
    if (drawn != null)
    {
      Color c = drawn.material.color;
      drawn.material.color = new Color(c.r, c.g, c.b, value);
    }
  }

  private void UpdateRenderer()
  {
    if (renderer != null)
    {
      renderer.enabled = visible && !culled;
    }
  }
}
