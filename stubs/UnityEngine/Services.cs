// Stand-in for the game engine's static services (UnityEngine): the simulated clock, input that the
// host sets for each frame, screen, application and scene loading, logging, saved preferences in a
// file, resources read from files, yield instructions, layers and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class HideInInspector : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class SerializeField : Attribute
  {
  }

  public enum SendMessageOptions
  {
    RequireReceiver,
    DontRequireReceiver
  }

  public enum LogType
  {
    Error,
    Assert,
    Warning,
    Log,
    Exception
  }

  public static class Time
  {
    public static float time { get { return Host.time; } }
    public static float deltaTime { get { return Host.FrameTime; } }
    public static float fixedDeltaTime { get { return Host.FrameTime; } }
    public static float realtimeSinceStartup { get { return Host.time; } }
  }

  public static class Screen
  {
    public static int width { get { return 1024; } }
    public static int height { get { return 768; } }
  }

  public enum TouchPhase
  {
    Began,
    Moved,
    Stationary,
    Ended,
    Canceled
  }

  public enum KeyCode
  {
    None = 0,
    E = 101,
    R = 114
  }

  public struct Touch
  {
    public Vector2 position;
    public Vector2 deltaPosition;
    public TouchPhase phase;
  }

  /// <summary>
  /// Reads the touches the host set for the current frame. There is no keyboard or joystick: no
  /// axis moves and no button or key is down.
  /// </summary>
  public static class Input
  {
    internal static readonly List<Touch> touches = new List<Touch>();

    public static int touchCount { get { return touches.Count; } }
    public static Touch GetTouch(int index) { return touches[index]; }

    public static float GetAxis(string axisName) { return 0f; }
    public static bool GetButton(string buttonName) { return false; }
    public static bool GetKey(KeyCode key) { return false; }
  }

  public delegate void LogCallback(string condition, string stackTrace, LogType type);

  public static class Application
  {
    internal static LogCallback logCallback;

    /// <summary>
    /// The stand-in passes no integrity check.
    /// </summary>
    public static bool genuine { get { return false; } }

    public static void LoadLevel(string name) { Host.LoadScene(name, 0f); }

    /// <summary>
    /// The scene is there after Host.AsyncLoadTime.
    /// </summary>
    public static AsyncOperation LoadLevelAsync(string name) { return Host.LoadScene(name, Host.AsyncLoadTime); }
    public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
    public static void OpenURL(string url) { Debug.Log("Opening " + url); }
  }

  public static class Debug
  {
    public static bool isDebugBuild { get { return false; } }

    public static void Log(object message) { Host.Log(LogType.Log, message); }
    public static void LogWarning(object message) { Host.Log(LogType.Warning, message); }
    public static void LogError(object message) { Host.Log(LogType.Error, message); }
  }

  public static class LayerMask
  {
    static readonly string[] layers = { "Default", "Explosion" };

    public static int NameToLayer(string layerName) { return Array.IndexOf(layers, layerName); }
  }

  /// <summary>
  /// Keys and values kept in a text file of the host's data folder, a line each holding the key, a
  /// tab and the value; every change is written through.
  /// </summary>
  public class PreferenceFile
  {
    readonly string fileName;
    readonly Dictionary<string, string> values = new Dictionary<string, string>();
    int session = -1;

    public PreferenceFile(string fileName)
    {
      this.fileName = fileName;
    }

    string FilePath { get { return Path.Combine(Host.DataPath, fileName); } }

    Dictionary<string, string> Values
    {
      get
      {
        if (session != Host.Session)
        {
          session = Host.Session;
          values.Clear();
          if (File.Exists(FilePath))
          {
            foreach (string line in File.ReadAllLines(FilePath))
            {
              int tab = line.IndexOf('\t');
              if (tab > 0)
              {
                values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
              }
            }
          }
        }
        return values;
      }
    }

    public bool HasKey(string key) { return Values.ContainsKey(key); }

    public string Get(string key, string defaultValue)
    {
      string value;
      return Values.TryGetValue(key, out value) ? value : defaultValue;
    }

    public void Set(string key, string value)
    {
      Values[key] = value;
      Directory.CreateDirectory(Host.DataPath);
      File.WriteAllLines(FilePath, values.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
    }

    /// <summary>
    /// The keys that start with prefix, without it.
    /// </summary>
    public IEnumerable<string> Keys(string prefix)
    {
      return Values.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).Select(k => k.Substring(prefix.Length)).ToArray();
    }
  }

  public static class PlayerPrefs
  {
    static readonly PreferenceFile file = new PreferenceFile("PlayerPrefs.txt");

    public static float GetFloat(string key, float defaultValue)
    {
      return float.Parse(file.Get(key, defaultValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture);
    }

    public static void SetFloat(string key, float value)
    {
      file.Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
    }

    public static void Save()
    {
    }
  }

  public class YieldInstruction
  {
  }

  public sealed class WaitForSeconds : YieldInstruction
  {
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
      this.seconds = seconds;
    }
  }

  public sealed class WaitForFixedUpdate : YieldInstruction
  {
  }

  public sealed class Coroutine : YieldInstruction
  {
    internal bool done;
  }

  public class AsyncOperation : YieldInstruction
  {
    public bool isDone { get; internal set; }
  }

  public static class Resources
  {
    /// <summary>
    /// Reads the file at path, with any extension, under the host's resources folder; null when
    /// there is none.
    /// </summary>
    public static Object Load(string path)
    {
      string folder = Path.Combine(Host.ResourcesPath, Path.GetDirectoryName(path));
      string file = Path.GetFileName(path);
      if (Directory.Exists(folder))
      {
        foreach (string candidate in Directory.GetFiles(folder))
        {
          if (Path.GetFileNameWithoutExtension(candidate) == file || Path.GetFileName(candidate) == file)
          {
            return new TextAsset(file, File.ReadAllBytes(candidate));
          }
        }
      }
      return null;
    }

    public static AsyncOperation UnloadUnusedAssets()
    {
      return new AsyncOperation { isDone = true };
    }
  }
}
