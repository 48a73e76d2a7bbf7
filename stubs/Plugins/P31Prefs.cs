// Stand-in for the key-value save plug-in (P31Prefs): values kept in a file of the host's data
// folder, written through on every change.
using System.Globalization;
using UnityEngine;

public static class P31Prefs
{
  static readonly PreferenceFile file = new PreferenceFile("P31Prefs.txt");

  public static bool HasKey(string key) { return file.HasKey(key); }

  public static int getInt(string key) { return int.Parse(file.Get(key, "0"), CultureInfo.InvariantCulture); }
  public static void setInt(string key, int value) { file.Set(key, value.ToString(CultureInfo.InvariantCulture)); }

  public static float getFloat(string key) { return float.Parse(file.Get(key, "0"), CultureInfo.InvariantCulture); }
  public static void setFloat(string key, float value) { file.Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }

  public static bool getBool(string key) { return file.Get(key, "False") == "True"; }
  public static void setBool(string key, bool value) { file.Set(key, value.ToString()); }

  public static string getString(string key) { return file.Get(key, string.Empty); }
  public static void setString(string key, string value) { file.Set(key, value); }

  /// <summary>
  /// Every change is already on disk.
  /// </summary>
  public static void synchronize()
  {
  }
}
