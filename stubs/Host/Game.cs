// Stand-in for the game's own localization and start screen: only the members that CysaLin and
// its host call. The game's words are handed in by the host in Languages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Localization
{
  public static Localization instance { get; } = new();

  public static event Action OnLanguageChange;

  /// <summary>Each language's words by key; English is the base that another language overrides.</summary>
  public Dictionary<string, Dictionary<string, string>> Languages { get; } = new();

  private Dictionary<string, string> m_translations = new();
  private LRUCache<string> m_cache = new(100);

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void SetupLanguage(string language)
  {
    m_translations = new Dictionary<string, string>();
    foreach (var name in new[] { "English", language })
      if (Languages.TryGetValue(name, out var words))
        foreach (var pair in words)
          m_translations[pair.Key] = pair.Value;
    m_cache.EvictAll();
  }

  public string GetSelectedLanguage() => PlayerPrefs.GetString("language", "English");

  public void SetLanguage(string language)
  {
    PlayerPrefs.SetString("language", language);
    SetupLanguage(language);
    OnLanguageChange?.Invoke();
  }

  /// <summary>Replaces each $word token with its text; a token with no text stays.</summary>
  public string Localize(string text)
  {
    if (m_cache.TryGetValue(text, out var result)) return result;
    result = Regex.Replace(text, @"\$(\w+)", token => m_translations.TryGetValue(token.Groups[1].Value, out var word) ? word : token.Value);
    m_cache.Put(text, result);
    return result;
  }
}

public class FejdStartup : MonoBehaviour
{
  /// <summary>Builds the start screen; the stand-in draws nothing.</summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public void SetupGui()
  {
  }
}

/// <summary>Keeps the most recently used values up to a capacity.</summary>
public class LRUCache<T>(int capacity)
{
  private readonly Dictionary<string, LinkedListNode<(string Key, T Value)>> _nodes = new();
  private readonly LinkedList<(string Key, T Value)> _order = new();

  public bool TryGetValue(string key, out T value)
  {
    value = default;
    if (!_nodes.TryGetValue(key, out var node)) return false;
    _order.Remove(node);
    _order.AddFirst(node);
    value = node.Value.Value;
    return true;
  }

  public void Put(string key, T value)
  {
    if (_nodes.TryGetValue(key, out var node)) _order.Remove(node);
    else if (_nodes.Count == capacity)
    {
      _nodes.Remove(_order.Last.Value.Key);
      _order.RemoveLast();
    }

    _nodes[key] = _order.AddFirst((key, value));
  }

  public void EvictAll()
  {
    _nodes.Clear();
    _order.Clear();
  }
}
