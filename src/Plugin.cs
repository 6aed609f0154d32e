/*
 * Adds Ukrainian to the game and to other loaded add-ons. When Ukrainian is selected, it fills the
 * game's translation table from an embedded fallback list and appends words to Innangard's
 * language file. It translates ExtendedBosses messages and keeps the shared
 * LiteralTranslations.Ukrainian flag in step with the chosen language. Awake loads the data and
 * adds the core patches. Start runs once every plugin is loaded, so it can reach the other
 * add-ons' assemblies by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;

namespace CysaLin;

[BepInPlugin(Guid, "CysaLin", "1.0.0")]
[BepInDependency(InnangardGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
  private const string Guid = "calvetro.cysalin";
  private const string InnangardGuid = "com.yololo.innangard";
  private const string ExtendedBossesGuid = "j1ga.extendedbosses";
  private const string Ukrainian = "Ukrainian";
  /// <summary>
  /// These are reflected handles to Localization's private word table and lookup cache. The cache
  /// must be cleared after the table changes, or it keeps returning the earlier results.
  /// </summary>
  private static readonly AccessTools.FieldRef<Localization, Dictionary<string, string>> Words = AccessTools.FieldRefAccess<Localization, Dictionary<string, string>>("m_translations");
  private static readonly AccessTools.FieldRef<Localization, LRUCache<string>> Cache = AccessTools.FieldRefAccess<Localization, LRUCache<string>>("m_cache");
  private static Dictionary<string, string> _fallback;
  private static Dictionary<string, string> _innangard;
  private static Dictionary<string, string> _extendedBosses;
  /// <summary>
  /// This is set only when Innangard's Invalidate method is found with the expected signature.
  /// Otherwise it stays null.
  /// </summary>
  private static Action _refreshInnangard;

  private Harmony _harmony;

  private void Awake()
  {
    // The resource must contain both a Fallback and an Innangard section, or the indexers below
    // throw.
    var languages = ReadResource<Dictionary<string, Dictionary<string, string>>>("Ukrainian.json");
    _fallback = languages["Fallback"];
    _innangard = languages["Innangard"];
    _harmony = new Harmony(Guid);
    PatchPostfix(typeof(Localization), "SetupLanguage", nameof(ApplyLanguage));
    PatchPostfix(typeof(FejdStartup), "SetupGui", nameof(ApplyStartupLanguage));
    Localization.OnLanguageChange += ApplySelectedLanguage;
    if (Chainloader.PluginInfos.TryGetValue(InnangardGuid, out var innangard) && innangard.Instance)
    {
      var innangardLocalization = innangard.Instance.GetType().Assembly.GetType("Innangard.InnangardLocalization");
      var readLanguageFile = innangardLocalization == null
        ? null
        : AccessTools.DeclaredMethod(innangardLocalization, "ReadLanguageFile", [typeof(string)]);
      var invalidate = innangardLocalization == null
        ? null
        : AccessTools.DeclaredMethod(innangardLocalization, "Invalidate", Type.EmptyTypes);
      // The patch is added only when both methods match the expected return types. A different
      // Innangard build is left unpatched.
      if (readLanguageFile?.ReturnType == typeof(Dictionary<string, string>) &&
          invalidate?.ReturnType == typeof(void))
      {
        _harmony.Patch(readLanguageFile, postfix: Last(nameof(AddInnangardWords)));
        _refreshInnangard = (Action)invalidate.CreateDelegate(typeof(Action));
      }
    }
  }

  private void Start()
  {
    // This uses the saved preference, since the language may not be selected in the game yet at
    // this point.
    LiteralTranslations.Ukrainian = PlayerPrefs.GetString("language") == Ukrainian;
    LiteralTranslations.Install(_harmony);
    if (Chainloader.PluginInfos.TryGetValue(ExtendedBossesGuid, out var extendedBosses) && extendedBosses.Instance)
    {
      var plugin = extendedBosses.Instance.GetType().Assembly.GetType("ExtendedBosses.ExtendedBossesPlugin");
      var localize = plugin == null
        ? null
        : AccessTools.DeclaredMethod(plugin, "L", [typeof(string), typeof(string[])]);
      if (localize?.ReturnType == typeof(string))
      {
        _extendedBosses = ReadResource<Dictionary<string, string>>("ExtendedBosses.json");
        _harmony.Patch(localize, new HarmonyMethod(AccessTools.DeclaredMethod(typeof(Plugin), nameof(TranslateBossText))));
      }
    }
  }

  internal static T ReadResource<T>(string name)
  {
    using (var stream = typeof(Plugin).Assembly.GetManifestResourceStream(typeof(Plugin).Namespace + "." + name))
    using (StreamReader reader = new(stream))
      return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
  }

  /// <summary>
  /// This is a prefix. Returning true lets the original L run, which happens when another language
  /// is active or the key is not listed. Returning false replaces its result. For example, the text
  /// "{0} awakens" with args ["Troll"] becomes "Troll awakens" before it is localized.
  /// </summary>
  private static bool TranslateBossText(string key, string[] args, ref string __result)
  {
    if (!LiteralTranslations.Ukrainian || !_extendedBosses.TryGetValue(key, out var text)) return true;
    var translated = args == null || args.Length == 0 ? text : string.Format(text, args);
    __result = Localization.instance.Localize(translated);
    return false;
  }

  private void OnDestroy()
  {
    Localization.OnLanguageChange -= ApplySelectedLanguage;
  }

  private void PatchPostfix(Type type, string method, string postfix)
  {
    _harmony.Patch(AccessTools.DeclaredMethod(type, method), postfix: Last(postfix));
  }

  /// <summary>
  /// Last priority runs this postfix after other plugins' postfixes, so it sees their changes to
  /// the result.
  /// </summary>
  private static HarmonyMethod Last(string method)
  {
    return new HarmonyMethod(AccessTools.DeclaredMethod(typeof(Plugin), method)) { priority = Priority.Last };
  }

  private static void AddInnangardWords(string language, ref Dictionary<string, string> __result)
  {
    if (language != Ukrainian) return;
    // A null result from the original is replaced with an empty table, so the Innangard words
    // still get added.
    if (__result == null) __result = new Dictionary<string, string>(StringComparer.Ordinal);
    Fill(__result, _innangard);
  }

  private static void ApplyStartupLanguage()
  {
    LiteralTranslations.Ukrainian = Localization.instance.GetSelectedLanguage() == Ukrainian;
    if (!LiteralTranslations.Ukrainian) return;
    // Invalidating makes Innangard read its language file again, which goes through the patched
    // ReadLanguageFile.
    _refreshInnangard?.Invoke();
    ApplySelectedLanguage();
  }

  private static void ApplySelectedLanguage()
  {
    var localization = Localization.instance;
    var language = localization.GetSelectedLanguage();
    LiteralTranslations.Ukrainian = language == Ukrainian;
    ApplyLanguage(localization, language);
  }

  private static void ApplyLanguage(Localization __instance, string language)
  {
    // The cache is cleared only when Fill actually changed a word.
    if (language == Ukrainian && Fill(Words(__instance), _fallback)) Cache(__instance).EvictAll();
  }

  /// <summary>
  /// An entry is written when the key is missing or its current text contains no Cyrillic, which
  /// treats it as untranslated. For example, "Wood" is replaced and "Дерево" is kept. The table is
  /// changed in place, and the method returns whether anything was written.
  /// </summary>
  private static bool Fill(Dictionary<string, string> words, Dictionary<string, string> additions)
  {
    var changed = false;
    foreach (var pair in additions)
      if (!words.TryGetValue(pair.Key, out var current) || !HasCyrillic(current))
      {
        words[pair.Key] = pair.Value;
        changed = true;
      }

    return changed;
  }

  /// <summary>
  /// This checks the Unicode Cyrillic and Cyrillic Supplement blocks, U+0400 to U+052F.
  /// </summary>
  private static bool HasCyrillic(string text)
  {
    foreach (var character in text)
      if (character is >= '\u0400' and <= '\u052f')
        return true;

    return false;
  }
}
