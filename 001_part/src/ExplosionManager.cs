/*
 * Plays one explosion effect at a time on a quad parented to the effect camera. Start creates that
 * quad, hidden, on the "Explosion" layer. StartExplosion does nothing while a blast is playing;
 * otherwise a coroutine shows the quad and plays the "Explode" UV animation. Each tick it maps the
 * deformed cell position through the main camera to the screen and back through the effect camera,
 * shrinking the quad as the animation progresses. It ends when the animation finishes,
 * StopExplosion clears the flag, or the cell leaves the window around DeformerManager's current
 * position.
 */
using UnityEngine;
using System.Collections;

public class ExplosionManager : MonoBehaviour
{
  Camera effectCamera;
  Camera mainCamera;
  int explosionLayer;
  public GameObject QuadPrefab;
  GameObject explosion;
  UVAnimationManager animManager;

  public Vector3 StartPosition = new Vector3(0.0f, 0.0f, 50.0f);
  public Quaternion StartOrientation = Quaternion.identity;
  public Vector3 StartScale = new Vector3(1.0f, 1.0f, 1.0f);
  public Vector3 EndScale = new Vector3(0.8f, 0.8f, 1.0f);
  public float UpdateRate = 0.06666667f;

  public int XDrawBounds = 5;
  public int YDrawBounds = 4;

  public static ExplosionManager Instance { get; private set; }

  void Awake()
  {
    useGUILayout = false;
    if (Instance != null && Instance != this)
    {
      Debug.LogWarning("Attempting to reate ExplosionManager when an instance already exists!");
      DestroyObject(gameObject);
      return;
    }

    if (Instance == null)
    {
      Instance = this;
    }
  }

  // Use this for initialization
  void Start()
  {
    // Only the singleton builds the explosion quad.
    if (Instance == this)
    {
      IsExploding = false;
      effectCamera = GameObject.FindGameObjectWithTag("EffectCamera").GetComponent<Camera>();
      mainCamera = Camera.mainCamera;

      if (effectCamera == null)
      {
        Debug.LogError("Unable to find effects camera for explosion");
      }

      explosionLayer = LayerMask.NameToLayer("Explosion");
      explosion = Instantiate(QuadPrefab, StartPosition, StartOrientation) as GameObject;
      explosion.layer = explosionLayer;
      explosion.transform.parent = effectCamera.transform;
      explosion.active = false;
      animManager = explosion.GetComponent<UVAnimationManager>();
    }
  }

  void OnDestroy()
  {
    if (Instance == this)
    {
      // The quad is a child of the effect camera, not of this object, so it has to be destroyed
      // explicitly.
      DestroyObject(explosion);
      Instance = null;
    }
  }

  [HideInInspector]
  public bool IsExploding { get; private set; }

  public void StartExplosion(int x, int y, int z)
  {
    if (!IsExploding)
    {
      IsExploding = true;
      StartCoroutine(DoExplosionAnimation(x, y, z));
    }
  }

  void StopExplosion()
  {
    IsExploding = false;
  }

  IEnumerator DoExplosionAnimation(int x, int y, int z)
  {
    explosion.active = true;
    explosion.transform.localPosition = StartPosition;
    explosion.transform.localRotation = StartOrientation;
    animManager.PlayAnimation("Explode", 1);

    // Any one of three conditions ends the loop: the flag is cleared, the animation stops, or the
    // cell scrolls out of the draw window.
    while (IsExploding && animManager.IsPlaying && IsInBounds(x, y))
    {
      Vector3 pos = ShadedSphereDeformer.CalculateDeformedPosition(x, y, z);

      Vector3 viewPos = mainCamera.WorldToScreenPoint(pos);

      Vector3 worldPos = effectCamera.ScreenToWorldPoint(viewPos);

      // Keeps the screen-aligned x and y but fixes the quad at world z 2.
      explosion.transform.position = new Vector3(worldPos.x, worldPos.y, 2.0f);
      // Lerp clamps Progress to 0..1, so by default the quad shrinks from 1 to 0.8 on x and y.
      explosion.transform.localScale = Vector3.Lerp(StartScale, EndScale, animManager.Progress);

      yield return new WaitForSeconds(UpdateRate);
    }

    // Resetting here lets the next StartExplosion call run again.
    IsExploding = false;
    explosion.active = false;
  }

  private bool IsInBounds(int x, int y)
  {
    float extents = GlobalsManager.Instance.UnitsPerAxis;
    Vector2 position = new Vector3(
      DeformerManager.Instance.CurrentPosition.x % extents,
      DeformerManager.Instance.CurrentPosition.y % extents);
    float dY = Wrap(y - position.y);
    float dX = Wrap(x - position.x);

    // With the default bounds, a cell is drawn while its wrapped offset is within ±5 on x and ±4
    // on y, with the bounds included.
    if (dY > YDrawBounds || dY < -YDrawBounds || dX > XDrawBounds || dX < -XDrawBounds)
    {
      return false;
    }
    else
    {
      return true;
    }
  }

  /// <summary>
  /// Same folding as DeformerManager.Wrap: with 25 units per axis, 20 becomes -5 and -14 becomes
  /// 11.
  /// </summary>
  public float Wrap(float val)
  {
    while (val > GlobalsManager.Instance.UnitsPerAxis / 2.0f)
    {
      val -= GlobalsManager.Instance.UnitsPerAxis;
    }

    while (val < -1.0f * (GlobalsManager.Instance.UnitsPerAxis / 2.0f))
    {
      val += GlobalsManager.Instance.UnitsPerAxis;
    }

    return val;
  }
}
