// Stand-in for the game engine's built-in components and assets (UnityEngine): renderers,
// materials, textures, cameras, audio sources and clips, text assets. There is no graphics or sound
// device: they keep the values the game sets, cameras project with real math, and an audio source
// plays for its clip's length on the simulated clock.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Texture : Object
  {
    public int width;
    public int height;

    public Texture(int width, int height)
    {
      this.width = width;
      this.height = height;
    }
  }

  public class Material : Object
  {
    public Color color = Color.white;
    public Texture mainTexture;
    readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
    readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

    public Material(string name)
    {
      this.name = name;
    }

    public Material(Material source)
    {
      name = source.name;
      color = source.color;
      mainTexture = source.mainTexture;
      offsets = new Dictionary<string, Vector2>(source.offsets);
      scales = new Dictionary<string, Vector2>(source.scales);
    }

    public Vector2 mainTextureOffset
    {
      get { return GetTextureOffset("_MainTex"); }
      set { SetTextureOffset("_MainTex", value); }
    }

    public Vector2 GetTextureOffset(string propertyName)
    {
      Vector2 offset;
      return offsets.TryGetValue(propertyName, out offset) ? offset : Vector2.zero;
    }

    public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
    public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }
  }

  public static class Shader
  {
    static readonly Dictionary<string, Vector3> globals = new Dictionary<string, Vector3>();

    public static void SetGlobalVector(string propertyName, Vector3 value) { globals[propertyName] = value; }

    public static Vector3 GetGlobalVector(string propertyName)
    {
      Vector3 value;
      return globals.TryGetValue(propertyName, out value) ? value : Vector3.zero;
    }
  }

  public class Renderer : Component
  {
    public bool enabled = true;
    [SerializeField] Material shared;
    Material own;

    public Material sharedMaterial
    {
      get { return own ?? shared; }
      set
      {
        shared = value;
        own = null;
      }
    }

    /// <summary>
    /// The first read gives this renderer its own copy, so changes stay with it.
    /// </summary>
    public Material material
    {
      get
      {
        if (own == null && shared != null)
        {
          own = new Material(shared);
        }
        return own;
      }
      set { own = value; }
    }
  }

  public class Camera : Behaviour
  {
    public float fieldOfView = 60f;
    public bool orthographic;
    public float orthographicSize = 5f;

    /// <summary>
    /// The first active camera tagged MainCamera.
    /// </summary>
    public static Camera main
    {
      get
      {
        GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
        return go == null ? null : go.camera;
      }
    }

    public static Camera mainCamera { get { return main; } }

    float PixelsPerUnit(float depth)
    {
      if (orthographic)
      {
        return Screen.height / (2f * orthographicSize);
      }
      return Screen.height / (2f * depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0));
    }

    /// <summary>
    /// Pixels from the bottom left of the screen, with z the depth in front of the camera, which
    /// looks along its own z axis.
    /// </summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
      Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
      float unit = PixelsPerUnit(local.z);
      return new Vector3(Screen.width / 2f + local.x * unit, Screen.height / 2f + local.y * unit, local.z);
    }

    public Vector3 ScreenToWorldPoint(Vector3 position)
    {
      float unit = PixelsPerUnit(position.z);
      Vector3 local = new Vector3((position.x - Screen.width / 2f) / unit, (position.y - Screen.height / 2f) / unit, position.z);
      return transform.position + transform.rotation * local;
    }
  }

  public class AudioClip : Object
  {
    public float length;

    public AudioClip(string name, float length)
    {
      this.name = name;
      this.length = length;
    }
  }

  /// <summary>
  /// Keeps its settings and plays on the simulated clock: isPlaying holds until the clip's length
  /// has played, unless it loops.
  /// </summary>
  public class AudioSource : Behaviour
  {
    public AudioClip clip;
    public float volume = 1f;
    public bool mute;
    public bool loop;
    public bool playOnAwake = true;
    float startTime;
    float pausedTime;
    bool playing;

    public bool isPlaying
    {
      get { return playing && (loop || clip == null || Time.time - startTime < clip.length); }
    }

    public float time
    {
      get
      {
        if (!playing)
        {
          return pausedTime;
        }
        float t = Time.time - startTime;
        return clip != null && loop && clip.length > 0f ? t % clip.length : t;
      }
    }

    public void Play()
    {
      playing = true;
      startTime = Time.time;
    }

    public void Pause()
    {
      pausedTime = time;
      playing = false;
    }

    public void Stop()
    {
      pausedTime = 0f;
      playing = false;
    }

    public void PlayOneShot(AudioClip oneShot)
    {
      Host.PlayedSound(this, oneShot);
    }
  }

  public class TextAsset : Object
  {
    public TextAsset(string name, byte[] bytes)
    {
      this.name = name;
      this.bytes = bytes;
    }

    public byte[] bytes { get; private set; }
  }
}
