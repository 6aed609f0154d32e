// Stand-in for Unity's UnityEngine: only the members that CysaLin and its host call.
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
  public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);
}

public class MonoBehaviour : Object
{
}

/// <summary>Saved preferences, kept in memory.</summary>
public static class PlayerPrefs
{
  private static readonly Dictionary<string, string> Values = new();

  public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var value) ? value : defaultValue;

  public static void SetString(string key, string value) => Values[key] = value;
}
