// Does the host's part: the game's words, BepInEx loading the plug-ins, and Unity calling their
// messages; then plays the game's language steps and prints what the player would see.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using ExtendedBosses;
using Innangard;
using UnityEngine;

var plugins = Loader.Load(args.Length > 0 ? args[0] : "English");
var game = Localization.instance;
game.SetupLanguage(game.GetSelectedLanguage());
new FejdStartup().SetupGui();
Show("Start screen");
game.SetLanguage(game.GetSelectedLanguage() == "English" ? "Ukrainian" : "English");
Show("Language changed");
foreach (var plugin in plugins) Loader.Call(plugin, "OnDestroy");

void Show(string step)
{
  Console.WriteLine($"{step} ({game.GetSelectedLanguage()}):");
  Console.WriteLine("  game words:  " + game.Localize("$wood, $stone, $enemy_troll"));
  Console.WriteLine("  Innangard:   " + InnangardLocalization.Translate("innangard_gate"));
  Console.WriteLine("  boss:        " + ExtendedBossesPlugin.L("{0} awakens", "$enemy_troll"));
  Console.WriteLine("  altar:       " + ExtendedBossesPlugin.AltarHint(false));
}

public static class Loader
{
  /// <summary>
  /// Saves the language, gives the game its words (Ukrainian: one translated, one left in
  /// English, one missing), then loads Innangard, ExtendedBosses and CysaLin in that order.
  /// </summary>
  public static BaseUnityPlugin[] Load(string savedLanguage)
  {
    PlayerPrefs.SetString("language", savedLanguage);
    var languages = Localization.instance.Languages;
    languages["English"] = new Dictionary<string, string> { ["wood"] = "Wood", ["stone"] = "Stone", ["enemy_troll"] = "Troll" };
    languages["Ukrainian"] = new Dictionary<string, string> { ["wood"] = "Деревина", ["stone"] = "Stone" };
    BaseUnityPlugin[] plugins = [new InnangardPlugin(), new ExtendedBossesPlugin(), new CysaLin.Plugin()];
    foreach (var plugin in plugins)
      Chainloader.PluginInfos[plugin.GetType().GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Instance = plugin };
    foreach (var message in new[] { "Awake", "Start" })
      foreach (var plugin in plugins)
        Call(plugin, message);
    return plugins;
  }

  /// <summary>Calls a Unity message such as Awake, as Unity does: by name, whatever its access.</summary>
  public static void Call(BaseUnityPlugin plugin, string message) =>
    plugin.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
}
