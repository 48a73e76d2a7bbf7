// Stand-in for the game engine's math types (UnityEngine): vectors, rotations, colours, Mathf and
// Random. Only the members the game calls, doing the real math.
using System;

namespace UnityEngine
{
  public struct Vector2
  {
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
      this.x = x;
      this.y = y;
    }

    public static Vector2 zero { get { return new Vector2(0f, 0f); } }
    public static Vector2 one { get { return new Vector2(1f, 1f); } }

    public float sqrMagnitude { get { return x * x + y * y; } }
    public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

    public Vector2 normalized
    {
      get
      {
        float m = magnitude;
        return m > 1e-5f ? this / m : zero;
      }
    }

    public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }

    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
    public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    public static Vector2 operator *(float d, Vector2 a) { return a * d; }
    public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
    public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 1e-10f; }
    public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

    public override bool Equals(object other) { return other is Vector2 && this == (Vector2)other; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
    public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
  }

  public struct Vector3
  {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public Vector3(float x, float y) : this(x, y, 0f)
    {
    }

    public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
    public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
    public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

    public float sqrMagnitude { get { return x * x + y * y + z * z; } }
    public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

    public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
      t = Mathf.Clamp01(t);
      return a + (b - a) * t;
    }

    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
    {
      return SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
    }

    /// <summary>
    /// A critically damped spring per axis, the same rule as Mathf.SmoothDamp, with the change
    /// limited to maxSpeed * smoothTime in length.
    /// </summary>
    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
    {
      Vector3 change = current - target;
      float maxChange = maxSpeed * Mathf.Max(0.0001f, smoothTime);
      if (change.sqrMagnitude > maxChange * maxChange)
      {
        change = change * (maxChange / change.magnitude);
      }
      Vector3 limitedTarget = current - change;
      float vx = currentVelocity.x, vy = currentVelocity.y, vz = currentVelocity.z;
      // Each axis here snaps to the target on its own when its step would pass it. Unity's
      // Vector3.SmoothDamp instead snaps all three axes together, once the whole vector step
      // passes the target.
      Vector3 result = new Vector3(
        Mathf.SmoothDamp(current.x, limitedTarget.x, ref vx, smoothTime, float.PositiveInfinity, deltaTime),
        Mathf.SmoothDamp(current.y, limitedTarget.y, ref vy, smoothTime, float.PositiveInfinity, deltaTime),
        Mathf.SmoothDamp(current.z, limitedTarget.z, ref vz, smoothTime, float.PositiveInfinity, deltaTime));
      currentVelocity = new Vector3(vx, vy, vz);
      return result;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator *(float d, Vector3 a) { return a * d; }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
    public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

    public override bool Equals(object other) { return other is Vector3 && this == (Vector3)other; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
    public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
  }

  public struct Quaternion
  {
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w)
    {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

    /// <summary>
    /// Setting turns z, then x, then y degrees, the engine's order.
    /// </summary>
    public Vector3 eulerAngles
    {
      // Only setting is offered, unlike Unity's eulerAngles, which can also be read back as
      // angles.
      set { this = Euler(value); }
    }

    public static Quaternion Euler(Vector3 euler)
    {
      return AngleAxis(euler.y, new Vector3(0f, 1f, 0f)) * AngleAxis(euler.x, new Vector3(1f, 0f, 0f)) * AngleAxis(euler.z, new Vector3(0f, 0f, 1f));
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      double half = angle * Math.PI / 360.0;
      float s = (float)Math.Sin(half);
      float m = axis.magnitude;
      if (m < 1e-6f)
      {
        return identity;
      }
      return new Quaternion(axis.x / m * s, axis.y / m * s, axis.z / m * s, (float)Math.Cos(half));
    }

    public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
      return new Vector3(r.x, r.y, r.z);
    }
  }

  public struct Color
  {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public Color(float r, float g, float b) : this(r, g, b, 1f)
    {
    }

    public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
    public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
    public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
  }

  public static class Mathf
  {
    public const float PI = (float)Math.PI;

    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static float Cos(float f) { return (float)Math.Cos(f); }
    public static float Log(float f) { return (float)Math.Log(f); }
    public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
    public static float Min(float a, float b) { return a < b ? a : b; }
    public static int Min(int a, int b) { return a < b ? a : b; }
    public static float Max(float a, float b) { return a > b ? a : b; }
    public static int Max(int a, int b) { return a > b ? a : b; }
    public static float Floor(float f) { return (float)Math.Floor(f); }
    public static float Ceil(float f) { return (float)Math.Ceiling(f); }
    public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f); }
    public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

    public static float Clamp(float value, float min, float max)
    {
      return value < min ? min : (value > max ? max : value);
    }

    public static int Clamp(int value, int min, int max)
    {
      return value < min ? min : (value > max ? max : value);
    }

    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
    {
      return SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
    }

    /// <summary>
    /// Moves current toward target as a critically damped spring that takes about smoothTime to
    /// arrive, never overshooting it.
    /// </summary>
    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
    {
      smoothTime = Max(0.0001f, smoothTime);
      float omega = 2f / smoothTime;
      float x = omega * deltaTime;
      float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
      float maxChange = maxSpeed * smoothTime;
      float change = Clamp(current - target, -maxChange, maxChange);
      float goal = target;
      target = current - change;
      float temp = (currentVelocity + omega * change) * deltaTime;
      currentVelocity = (currentVelocity - omega * temp) * decay;
      float result = target + (change + temp) * decay;
      if ((goal - current > 0f) == (result > goal))
      {
        result = goal;
        // With deltaTime zero this stub sets the velocity to 0. Unity's Mathf.SmoothDamp divides
        // by deltaTime here without checking it first.
        currentVelocity = deltaTime > 0f ? (result - goal) / deltaTime : 0f;
      }
      return result;
    }
  }

  public static class Random
  {
    /// <summary>
    /// The generator starts from the fixed seed 1, so every run draws the same numbers until
    /// InitState is called. Unity seeds its generator differently on each run.
    /// </summary>
    static System.Random generator = new System.Random(1);

    /// <summary>
    /// Restarts the sequence, so a run with the same seed draws the same numbers.
    /// </summary>
    public static void InitState(int seed)
    {
      generator = new System.Random(seed);
    }

    public static float value { get { return (float)(generator.Next(0, (1 << 24) + 1) / (double)(1 << 24)); } }

    public static int Range(int min, int max)
    {
      return max <= min ? min : generator.Next(min, max);
    }

    public static float Range(float min, float max)
    {
      return min + (max - min) * value;
    }
  }
}
