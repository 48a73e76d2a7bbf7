// Stand-in for the game engine's player loop (UnityEngine): the host side that the console Player
// and the tests drive. It keeps the scene's objects, runs Awake, OnEnable, Start and Update,
// coroutines, delayed destruction and scene loading on a simulated clock with a fixed frame step,
// and delivers messages by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public static class Host
  {
    class Routine
    {
      public MonoBehaviour owner;
      public IEnumerator body;
      public string name;
      public object wait;
      public double until;
      public int frame;
      public bool stopped;
      public readonly Coroutine handle = new Coroutine();
    }

    /// <summary>
    /// The simulated clock moves by this fixed step on every frame, so the time seen by the game
    /// advances in even 1/30 second steps, while Unity's frames last as long as they really take.
    /// </summary>
    public const float FrameTime = 1f / 30f;

    static readonly List<GameObject> objects = new List<GameObject>();
    static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    static readonly List<MonoBehaviour> starters = new List<MonoBehaviour>();
    static readonly List<MonoBehaviour> updaters = new List<MonoBehaviour>();
    static readonly List<Component> pendingAwakes = new List<Component>();
    static readonly List<Routine> routines = new List<Routine>();
    static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
    static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
    static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
    static string pendingScene;
    static AsyncOperation pendingLoad;
    static double loadAt;

    /// <summary>
    /// The time that loading a scene in the background takes.
    /// </summary>
    public const float AsyncLoadTime = 0.5f;
    static bool building;

    /// <summary>
    /// Folder of the saved preferences and of the game service's records.
    /// </summary>
    public static string DataPath = "save";

    /// <summary>
    /// Folder that Resources.Load reads.
    /// </summary>
    public static string ResourcesPath = "Resources";

    public static int Frame { get; private set; }
    public static int Session { get; private set; }
    internal static float time { get { return (float)Now; } }

    static double Now { get { return Frame * (double)FrameTime; } }

    /// <summary>
    /// The clock's reading after delay seconds, a little early so that a whole number of frames
    /// reaches it despite rounding.
    /// </summary>
    static double After(float delay)
    {
      return Now + delay - 1e-4;
    }

    /// <summary>
    /// Every line the game logs and every sound effect heard, in order, since the last Reset.
    /// </summary>
    public static readonly List<string> Lines = new List<string>();

    /// <summary>
    /// Exceptions thrown by the game's callbacks, which the loop reports and survives.
    /// </summary>
    public static readonly List<string> Exceptions = new List<string>();

    public static event Action<string> Printed;

    /// <summary>
    /// Raised by Reset, so that the plug-in stand-ins drop what they hold for the last session.
    /// </summary>
    public static event Action Resetting;

    /// <summary>
    /// Drops every object without calling it and starts a new session on the given folders, with
    /// the clock at zero and Random seeded.
    /// </summary>
    public static void Reset(string dataPath, string resourcesPath, int seed)
    {
      foreach (GameObject go in objects)
      {
        go.destroyed = true;
        foreach (Component c in go.components)
        {
          c.destroyed = true;
        }
      }
      objects.Clear();
      starters.Clear();
      updaters.Clear();
      pendingAwakes.Clear();
      routines.Clear();
      doomed.Clear();
      pendingScene = null;
      Lines.Clear();
      Exceptions.Clear();
      Input.touches.Clear();
      Application.logCallback = null;
      Frame = 0;
      Session++;
      DataPath = dataPath;
      ResourcesPath = resourcesPath;
      Random.InitState(seed);
      if (Resetting != null)
      {
        Resetting();
      }
    }

    public static void RegisterScene(string name, Action build)
    {
      scenes[name] = build;
    }

    /// <summary>
    /// Loads the scene at once, as the engine does at launch.
    /// </summary>
    public static void Open(string scene)
    {
      LoadScene(scene, 0f);
      SwitchScene();
    }

    /// <summary>
    /// A game object outside the scene: its components take values but nothing of theirs runs
    /// until it is instantiated.
    /// </summary>
    public static GameObject Prefab(string name)
    {
      return new GameObject(name, true);
    }

    public static void Run(float seconds)
    {
      int frames = (int)Math.Round(seconds / FrameTime);
      for (int i = 0; i < frames; i++)
      {
        Step();
      }
    }

    /// <summary>
    /// Runs one frame with the given touches: Starts, fixed-step coroutines, Updates, coroutines,
    /// then the end of the frame with its destruction and scene loading.
    /// </summary>
    public static void Step(params Touch[] touches)
    {
      Frame++;
      Input.touches.Clear();
      Input.touches.AddRange(touches);
      RunStarts();
      // Coroutines waiting on WaitForFixedUpdate resume once per frame here, just before the
      // Updates, while Unity runs its fixed steps at their own rate, zero or several times in one
      // frame.
      Resume(true);
      // Only Update is sent in the frame loop: no FixedUpdate or LateUpdate ever reaches a
      // behaviour, though Unity calls both.
      foreach (MonoBehaviour mb in updaters.ToArray())
      {
        if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
        {
          Call(mb, "Update", null);
        }
      }
      updaters.RemoveAll(mb => mb.destroyed);
      Resume(false);
      DestroyDue();
      if (pendingScene != null && Now >= loadAt)
      {
        SwitchScene();
      }
      Input.touches.Clear();
    }

    public static IEnumerable<GameObject> SceneObjects()
    {
      return objects.Where(go => !go.destroyed).ToArray();
    }

    internal static void Print(string line)
    {
      Lines.Add(line);
      if (Printed != null)
      {
        Printed(line);
      }
    }

    internal static void Log(LogType type, object message)
    {
      string text = message == null ? "Null" : message.ToString();
      Print(type == LogType.Log ? text : type.ToString().ToLowerInvariant() + ": " + text);
      if (Application.logCallback != null)
      {
        // The callback always receives an empty stack trace, while Unity hands it the call stack
        // of the message.
        Application.logCallback(text, string.Empty, type);
      }
    }

    internal static void PlayedSound(AudioSource source, AudioClip clip)
    {
      if (clip != null && !source.mute && source.enabled)
      {
        // Nothing is played: the effect becomes a logged line, and the source's volume has no
        // effect on it.
        Print("sfx " + clip.name);
      }
    }

    static void Report(Exception e)
    {
      if (e is TargetInvocationException && e.InnerException != null)
      {
        e = e.InnerException;
      }
      string text = e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
      Exceptions.Add(text);
      Log(LogType.Exception, text);
    }

    #region Objects and components

    internal static void Register(GameObject go)
    {
      objects.Add(go);
    }

    internal static Component AddComponent(GameObject go, Type type)
    {
      Component c = (Component)Activator.CreateInstance(type);
      c.gameObject = go;
      go.components.Add(c);
      if (!go.prefab)
      {
        Wake(c);
      }
      return c;
    }

    static bool Has(Type type, string method)
    {
      return FindMethod(type, method, null) != null;
    }

    /// <summary>
    /// Awakes a component of an active object; while a scene is being built the Awakes wait until
    /// the whole scene is there.
    /// </summary>
    static void Wake(Component c)
    {
      if (c.awoken || c.destroyed || !c.gameObject.activeInHierarchy)
      {
        return;
      }
      if (building)
      {
        pendingAwakes.Add(c);
        return;
      }
      c.awoken = true;
      MonoBehaviour mb = c as MonoBehaviour;
      if (mb == null)
      {
        return;
      }
      Type type = mb.GetType();
      if (Has(type, "Start") || Has(type, "Update"))
      {
        starters.Add(mb);
      }
      if (Has(type, "Update"))
      {
        updaters.Add(mb);
      }
      Call(mb, "Awake", null);
      if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
      {
        Call(mb, "OnEnable", null);
      }
    }

    static void RunStarts()
    {
      for (int i = 0; i < starters.Count; i++)
      {
        MonoBehaviour mb = starters[i];
        if (!mb.destroyed && (!mb.enabled || !mb.gameObject.activeInHierarchy))
        {
          continue;
        }
        starters.RemoveAt(i--);
        if (!mb.destroyed)
        {
          mb.started = true;
          Call(mb, "Start", null);
        }
      }
    }

    static IEnumerable<GameObject> Hierarchy(GameObject go)
    {
      yield return go;
      foreach (Transform child in go.transform.children.ToArray())
      {
        foreach (GameObject descendant in Hierarchy(child.gameObject))
        {
          yield return descendant;
        }
      }
    }

    internal static void SetActive(GameObject go, bool value)
    {
      if (go.activeSelf == value)
      {
        return;
      }
      if (go.prefab)
      {
        go.activeSelf = value;
        return;
      }
      if (!value)
      {
        GameObject[] affected = Hierarchy(go).Where(o => o.activeInHierarchy).ToArray();
        go.activeSelf = false;
        foreach (GameObject o in affected)
        {
          foreach (MonoBehaviour mb in o.components.OfType<MonoBehaviour>().ToArray())
          {
            if (mb.awoken && mb.enabled)
            {
              Call(mb, "OnDisable", null);
            }
            StopCoroutines(mb, null);
          }
        }
        return;
      }
      go.activeSelf = true;
      foreach (GameObject o in Hierarchy(go).Where(o => o.activeInHierarchy).ToArray())
      {
        foreach (Component c in o.components.ToArray())
        {
          if (!c.awoken)
          {
            Wake(c);
          }
          else if (c is MonoBehaviour && ((MonoBehaviour)c).enabled)
          {
            Call((MonoBehaviour)c, "OnEnable", null);
          }
        }
      }
    }

    internal static void KeepOnLoad(Object target)
    {
      GameObject go = target as GameObject ?? ((Component)target).gameObject;
      // A child handed to DontDestroyOnLoad keeps its whole root object alive here, while Unity
      // keeps only root objects and just warns when given a child.
      while (go.transform.parent != null)
      {
        go = go.transform.parent.gameObject;
      }
      go.kept = true;
    }

    internal static void Destroy(Object obj, float delay)
    {
      if (obj)
      {
        doomed.Add(new KeyValuePair<Object, double>(obj, After(delay)));
      }
    }

    static void DestroyDue()
    {
      while (true)
      {
        KeyValuePair<Object, double>[] due = doomed.Where(d => d.Value <= Now).ToArray();
        if (due.Length == 0)
        {
          break;
        }
        doomed.RemoveAll(d => d.Value <= Now);
        foreach (KeyValuePair<Object, double> d in due)
        {
          DestroyNow(d.Key, true);
        }
      }
      objects.RemoveAll(go => go.destroyed);
    }

    /// <summary>
    /// Calls OnDisable and OnDestroy on the object, its components and its children, after which
    /// the object compares equal to null.
    /// </summary>
    static void DestroyNow(Object obj, bool detach)
    {
      if (obj.destroyed)
      {
        return;
      }
      GameObject go = obj as GameObject;
      Component component = obj as Component;
      if (go != null)
      {
        foreach (Transform child in go.transform.children.ToArray())
        {
          DestroyNow(child.gameObject, false);
        }
        bool active = go.activeInHierarchy;
        foreach (Component c in go.components.ToArray())
        {
          Retire(c, active);
        }
        go.destroyed = true;
        if (detach && go.transform.parent != null)
        {
          go.transform.parent.children.Remove(go.transform);
        }
      }
      else if (component != null)
      {
        // A Transform is removed like any other component here, while Unity refuses to destroy a
        // Transform and logs an error instead.
        Retire(component, component.gameObject.activeInHierarchy);
        component.gameObject.components.Remove(component);
      }
      else
      {
        obj.destroyed = true;
      }
    }

    static void Retire(Component c, bool active)
    {
      MonoBehaviour mb = c as MonoBehaviour;
      if (mb != null && mb.awoken && !mb.destroyed)
      {
        if (active && mb.enabled)
        {
          Call(mb, "OnDisable", null);
        }
        Call(mb, "OnDestroy", null);
        StopCoroutines(mb, null);
      }
      c.destroyed = true;
    }

    #endregion

    #region Instantiate

    internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
    {
      GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
      if (source == null)
      {
        throw new ArgumentException("The Object you want to instantiate is null.");
      }
      Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
      GameObject clone = CloneObjects(source, map);
      foreach (KeyValuePair<object, object> pair in map.ToArray())
      {
        if (pair.Key is Component)
        {
          CopyFields(pair.Key, pair.Value, map);
        }
      }
      if (position.HasValue)
      {
        clone.transform.position = position.Value;
        clone.transform.rotation = rotation.Value;
      }
      foreach (GameObject o in Hierarchy(clone))
      {
        foreach (Component c in o.components.ToArray())
        {
          Wake(c);
        }
      }
      return original is GameObject ? (Object)clone : (Object)map[original];
    }

    static GameObject CloneObjects(GameObject source, Dictionary<object, object> map)
    {
      GameObject go = new GameObject(source.name + "(Clone)");
      go.activeSelf = source.activeSelf;
      go.tag = source.tag;
      go.layer = source.layer;
      map[source] = go;
      map[source.transform] = go.transform;
      foreach (Component c in source.components)
      {
        if (!(c is Transform))
        {
          Component copy = (Component)Activator.CreateInstance(c.GetType());
          copy.gameObject = go;
          go.components.Add(copy);
          map[c] = copy;
        }
      }
      foreach (Transform child in source.transform.children)
      {
        GameObject childCopy = CloneObjects(child.gameObject, map);
        childCopy.transform.parent = go.transform;
      }
      return go;
    }

    static bool SerializableType(Type t)
    {
      if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
      {
        return true;
      }
      if (t.IsArray)
      {
        return SerializableType(t.GetElementType());
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
      {
        return SerializableType(t.GetGenericArguments()[0]);
      }
      return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
    }

    /// <summary>
    /// The fields the engine would save: public ones and those marked SerializeField, of types it
    /// can save.
    /// </summary>
    static FieldInfo[] SerializedFields(Type type)
    {
      FieldInfo[] fields;
      if (!serializedFields.TryGetValue(type, out fields))
      {
        List<FieldInfo> list = new List<FieldInfo>();
        for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
        {
          foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          {
            if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType))
            {
              list.Add(f);
            }
          }
        }
        fields = list.ToArray();
        serializedFields[type] = fields;
      }
      return fields;
    }

    static void CopyFields(object source, object target, Dictionary<object, object> map)
    {
      foreach (FieldInfo f in SerializedFields(source.GetType()))
      {
        f.SetValue(target, CloneValue(f.GetValue(source), map));
      }
    }

    static object CloneValue(object value, Dictionary<object, object> map)
    {
      if (value == null || value is string || value.GetType().IsValueType)
      {
        return value;
      }
      object mapped;
      if (value is Object)
      {
        return map.TryGetValue(value, out mapped) ? mapped : value;
      }
      Array array = value as Array;
      if (array != null)
      {
        Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
        for (int i = 0; i < array.Length; i++)
        {
          copy.SetValue(CloneValue(array.GetValue(i), map), i);
        }
        return copy;
      }
      IList list = value as IList;
      if (list != null)
      {
        IList copy = (IList)Activator.CreateInstance(value.GetType());
        foreach (object item in list)
        {
          copy.Add(CloneValue(item, map));
        }
        return copy;
      }
      object clone = Activator.CreateInstance(value.GetType(), true);
      CopyFields(value, clone, map);
      return clone;
    }

    #endregion

    #region Messages

    static MethodInfo FindMethod(Type type, string name, Type argument)
    {
      string key = type.FullName + "." + name + "(" + (argument == null ? "" : argument.FullName) + ")";
      MethodInfo found;
      if (methods.TryGetValue(key, out found))
      {
        return found;
      }
      MethodInfo withArgument = null, withoutArgument = null;
      for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
      {
        foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (m.Name != name)
          {
            continue;
          }
          ParameterInfo[] parameters = m.GetParameters();
          if (parameters.Length == 0 && withoutArgument == null)
          {
            withoutArgument = m;
          }
          else if (parameters.Length == 1 && argument != null && parameters[0].ParameterType.IsAssignableFrom(argument) && withArgument == null)
          {
            withArgument = m;
          }
        }
      }
      found = withArgument ?? withoutArgument;
      methods[key] = found;
      return found;
    }

    static object Call(MethodInfo m, MonoBehaviour target, object argument)
    {
      try
      {
        return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { argument });
      }
      catch (Exception e)
      {
        Report(e);
        return null;
      }
    }

    static void Call(MonoBehaviour target, string name, object argument)
    {
      MethodInfo m = FindMethod(target.GetType(), name, argument == null ? null : argument.GetType());
      if (m != null)
      {
        Call(m, target, argument);
      }
    }

    internal static object Invoke(MonoBehaviour target, string name, object argument)
    {
      MethodInfo m = FindMethod(target.GetType(), name, argument == null ? null : argument.GetType());
      if (m == null)
      {
        Log(LogType.Error, "Coroutine '" + name + "' couldn't be started!");
        return null;
      }
      return Call(m, target, argument);
    }

    /// <summary>
    /// Calls the method of that name on every behaviour of an active object, private ones too.
    /// </summary>
    internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
    {
      if (!go || !go.activeInHierarchy)
      {
        return;
      }
      bool received = false;
      foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
      {
        MethodInfo m = FindMethod(mb.GetType(), name, value == null ? null : value.GetType());
        if (m != null && !mb.destroyed)
        {
          received = true;
          Call(m, mb, value);
        }
      }
      if (!received && options == SendMessageOptions.RequireReceiver)
      {
        Log(LogType.Error, "SendMessage " + name + " has no receiver!");
      }
    }

    #endregion

    #region Coroutines

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body, string name)
    {
      if (body == null)
      {
        return null;
      }
      if (!owner.gameObject.activeInHierarchy)
      {
        Log(LogType.Error, "Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
        return null;
      }
      Routine r = new Routine { owner = owner, body = body, name = name };
      routines.Add(r);
      Advance(r);
      return r.handle;
    }

    static void Advance(Routine r)
    {
      r.frame = Frame;
      bool more;
      try
      {
        more = r.body.MoveNext();
      }
      catch (Exception e)
      {
        Report(e);
        more = false;
      }
      if (!more || r.stopped)
      {
        r.stopped = true;
        r.handle.done = true;
        return;
      }
      r.wait = r.body.Current;
      WaitForSeconds seconds = r.wait as WaitForSeconds;
      if (seconds != null)
      {
        r.until = After(seconds.seconds);
      }
    }

    static bool Ready(Routine r, bool fixedStep)
    {
      if (r.frame == Frame)
      {
        return false;
      }
      if (r.wait is WaitForFixedUpdate)
      {
        return fixedStep;
      }
      if (fixedStep)
      {
        return false;
      }
      if (r.wait is WaitForSeconds)
      {
        return Now >= r.until;
      }
      if (r.wait is Coroutine)
      {
        return ((Coroutine)r.wait).done;
      }
      if (r.wait is AsyncOperation)
      {
        return ((AsyncOperation)r.wait).isDone;
      }
      // Any other yielded value, an IEnumerator included, resumes the routine on the next frame,
      // while Unity runs a yielded IEnumerator as a nested coroutine and waits for it to finish.
      return true;
    }

    static void Resume(bool fixedStep)
    {
      foreach (Routine r in routines.ToArray())
      {
        if (!r.stopped && Ready(r, fixedStep))
        {
          Advance(r);
        }
      }
      routines.RemoveAll(r => r.stopped);
    }

    internal static void StopCoroutines(MonoBehaviour owner, string name)
    {
      foreach (Routine r in routines)
      {
        if (ReferenceEquals(r.owner, owner) && (name == null || r.name == name))
        {
          r.stopped = true;
          r.handle.done = true;
        }
      }
    }

    #endregion

    #region Scenes

    internal static AsyncOperation LoadScene(string name, float delay)
    {
      pendingScene = name;
      pendingLoad = new AsyncOperation();
      loadAt = After(delay);
      return pendingLoad;
    }

    /// <summary>
    /// Destroys every object not kept by DontDestroyOnLoad, then builds the scene; all Awakes of
    /// the new scene run once it is built.
    /// </summary>
    static void SwitchScene()
    {
      string name = pendingScene;
      AsyncOperation load = pendingLoad;
      pendingScene = null;
      Print("scene " + name);
      Action build;
      if (!scenes.TryGetValue(name, out build))
      {
        Log(LogType.Error, "Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
        return;
      }
      foreach (GameObject go in objects.ToArray())
      {
        if (!go.destroyed && !go.kept && go.transform.parent == null)
        {
          DestroyNow(go, false);
        }
      }
      objects.RemoveAll(go => go.destroyed);
      building = true;
      try
      {
        build();
      }
      catch (Exception e)
      {
        Report(e);
      }
      finally
      {
        building = false;
      }
      Component[] awaiting = pendingAwakes.ToArray();
      pendingAwakes.Clear();
      foreach (Component c in awaiting)
      {
        Wake(c);
      }
      // What destroys itself in Awake is gone before anything of the scene starts.
      DestroyDue();
      load.isDone = true;
    }

    #endregion
  }
}
