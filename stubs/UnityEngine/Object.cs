// Stand-in for the game engine's object model (UnityEngine): objects with the engine's null
// semantics for destroyed objects, game objects holding components, behaviours with coroutines, and
// transforms. The frame loop that drives them is Host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Object
  {
    internal bool destroyed;
    string objectName;

    public virtual string name
    {
      get { return objectName; }
      set { objectName = value; }
    }

    static bool IsNull(Object o)
    {
      return ReferenceEquals(o, null) || o.destroyed;
    }

    /// <summary>
    /// A destroyed object compares equal to null, as in the engine.
    /// </summary>
    public static bool operator ==(Object a, Object b)
    {
      bool aNull = IsNull(a), bNull = IsNull(b);
      return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) { return !(a == b); }

    public static implicit operator bool(Object o) { return !IsNull(o); }

    public override bool Equals(object other)
    {
      return other is Object ? this == (Object)other : other == null && IsNull(this);
    }

    public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

    /// <summary>
    /// Gives only the name, where Unity's ToString adds the object's type in parentheses after it.
    /// </summary>
    public override string ToString() { return name; }

    public static void Destroy(Object obj) { Host.Destroy(obj, 0f); }
    public static void Destroy(Object obj, float t) { Host.Destroy(obj, t); }
    public static void DestroyObject(Object obj) { Host.Destroy(obj, 0f); }
    public static void DontDestroyOnLoad(Object target) { Host.KeepOnLoad(target); }

    public static Object Instantiate(Object original) { return Host.Instantiate(original, null, null); }

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
      return Host.Instantiate(original, position, rotation);
    }

    public static Object FindObjectOfType(Type type)
    {
      Object[] found = FindObjectsOfType(type);
      return found.Length > 0 ? found[0] : null;
    }

    public static Object[] FindObjectsOfType(Type type)
    {
      List<Object> found = new List<Object>();
      foreach (GameObject go in Host.SceneObjects())
      {
        if (go.activeInHierarchy)
        {
          foreach (Component c in go.components)
          {
            if (type.IsInstanceOfType(c))
            {
              found.Add(c);
            }
          }
        }
      }
      return found.ToArray();
    }
  }

  public sealed class GameObject : Object
  {
    internal readonly List<Component> components = new List<Component>();
    internal readonly bool prefab;
    internal bool activeSelf = true;
    internal bool kept;

    public string tag = "Untagged";
    public int layer;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, false)
    {
    }

    internal GameObject(string name, bool prefab)
    {
      this.name = name;
      this.prefab = prefab;
      transform = new Transform();
      transform.gameObject = this;
      components.Add(transform);
      if (!prefab)
      {
        Host.Register(this);
      }
    }

    public Transform transform { get; private set; }

    /// <summary>
    /// Reads whether the object takes part in the frame; setting it activates or deactivates the
    /// object with its children.
    /// </summary>
    public bool active
    {
      get { return activeInHierarchy; }
      set { Host.SetActive(this, value); }
    }

    public bool activeInHierarchy
    {
      get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public Renderer renderer { get { return GetComponent<Renderer>(); } }
    public Camera camera { get { return GetComponent<Camera>(); } }

    public Component AddComponent(Type componentType) { return Host.AddComponent(this, componentType); }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    public Component GetComponent(Type type)
    {
      foreach (Component c in components)
      {
        if (type.IsInstanceOfType(c))
        {
          return c;
        }
      }
      return null;
    }

    public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

    public void SendMessage(string methodName, object value, SendMessageOptions options)
    {
      Host.SendMessage(this, methodName, value, options);
    }

    public static GameObject FindGameObjectWithTag(string tag)
    {
      GameObject[] found = FindGameObjectsWithTag(tag);
      return found.Length > 0 ? found[0] : null;
    }

    public static GameObject[] FindGameObjectsWithTag(string tag)
    {
      // A tag that is not defined just matches nothing here and gives an empty array, unlike
      // Unity, which throws for an undefined tag.
      List<GameObject> found = new List<GameObject>();
      foreach (GameObject go in Host.SceneObjects())
      {
        if (go.tag == tag && go.activeInHierarchy)
        {
          found.Add(go);
        }
      }
      return found.ToArray();
    }
  }

  public class Component : Object
  {
    internal bool awoken;
    internal bool started;

    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject.transform; } }
    public Renderer renderer { get { return gameObject.renderer; } }
    public Camera camera { get { return gameObject.camera; } }

    public string tag
    {
      get { return gameObject.tag; }
      set { gameObject.tag = value; }
    }

    public override string name
    {
      get { return gameObject.name; }
      set { gameObject.name = value; }
    }

    public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
    public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
  }

  public class Behaviour : Component
  {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour
  {
    public bool useGUILayout = true;

    public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

    /// <summary>
    /// Starts the named method of this behaviour; only coroutines started this way can be stopped
    /// by name.
    /// </summary>
    public Coroutine StartCoroutine(string methodName)
    {
      return Host.StartCoroutine(this, Host.Invoke(this, methodName, null) as IEnumerator, methodName);
    }

    public void StopCoroutine(string methodName) { Host.StopCoroutines(this, methodName); }
    public void StopAllCoroutines() { Host.StopCoroutines(this, null); }
  }

  public enum Space
  {
    World,
    Self
  }

  public class Transform : Component
  {
    [SerializeField] Vector3 local = Vector3.zero;
    [SerializeField] Quaternion localTurn = Quaternion.identity;
    [SerializeField] Vector3 scale = Vector3.one;
    Transform parentTransform;
    internal readonly HashSet<Transform> children = new HashSet<Transform>(ReferenceEqualityComparer.Instance);

    public Vector3 localPosition
    {
      get { return local; }
      set { local = value; }
    }

    public Quaternion localRotation
    {
      get { return localTurn; }
      set { localTurn = value; }
    }

    public Vector3 localScale
    {
      get { return scale; }
      set { scale = value; }
    }

    public Vector3 lossyScale
    {
      get { return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale); }
    }

    public Vector3 position
    {
      get { return parentTransform == null ? local : parentTransform.TransformPoint(local); }
      set { local = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
    }

    public Quaternion rotation
    {
      get { return parentTransform == null ? localTurn : parentTransform.rotation * localTurn; }
      set { localTurn = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
    }

    /// <summary>
    /// Reparenting keeps the world position and rotation, as the engine does.
    /// </summary>
    public Transform parent
    {
      get { return parentTransform; }
      set
      {
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        if (parentTransform != null)
        {
          parentTransform.children.Remove(this);
        }
        parentTransform = value;
        if (value != null)
        {
          value.children.Add(this);
        }
        // Only world position and rotation are restored, and localScale is left unchanged. The
        // world scale therefore follows the new parent, whereas Unity also adjusts localScale to
        // keep the world scale when the parent is set.
        position = worldPosition;
        rotation = worldRotation;
      }
    }

    public Vector3 TransformPoint(Vector3 point)
    {
      return position + rotation * Vector3.Scale(lossyScale, point);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
      Vector3 v = Quaternion.Inverse(rotation) * (point - position);
      Vector3 s = lossyScale;
      return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
    }

    public void Rotate(Vector3 eulerAngles, Space relativeTo)
    {
      Quaternion turn = Quaternion.Euler(eulerAngles);
      if (relativeTo == Space.Self)
      {
        localRotation = localRotation * turn;
      }
      else
      {
        rotation = turn * rotation;
      }
    }
  }
}
