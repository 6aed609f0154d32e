// Stand-in for the Innangard add-on: its plug-in and the language files it reads from its folder.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using Newtonsoft.Json;

namespace Innangard;

[BepInPlugin("com.yololo.innangard", "Innangard", "1.0.0")]
public sealed class InnangardPlugin : BaseUnityPlugin
{
  private void Awake()
  {
    Localization.OnLanguageChange += InnangardLocalization.Invalidate;
  }
}

public static class InnangardLocalization
{
  private static Dictionary<string, string> _words;

  /// <summary>Reads Languages/{language}.json beside this assembly; null where there is none.</summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static Dictionary<string, string> ReadLanguageFile(string language)
  {
    var path = Path.Combine(Path.GetDirectoryName(typeof(InnangardLocalization).Assembly.Location), "Languages", language + ".json");
    return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
  }

  public static void Invalidate() => _words = null;

  /// <summary>On first use reads the selected language's file, else the English one; an unknown key stays.</summary>
  public static string Translate(string key)
  {
    _words ??= ReadLanguageFile(Localization.instance.GetSelectedLanguage()) ?? ReadLanguageFile("English");
    return _words.TryGetValue(key, out var word) ? word : key;
  }
}
