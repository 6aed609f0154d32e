/*
 * Tests load the three plug-ins once through the example's Loader with Ukrainian saved, then check
 * that the game's words, Innangard's file words, ExtendedBosses' messages and literals, and the
 * LiteralTranslations.Ukrainian flag follow the selected language. The tests share
 * Localization.instance, PlayerPrefs, the OnLanguageChange event and that flag, so each test sets
 * the language or flag it needs before asserting.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using CysaLin;
using ExtendedBosses;
using HarmonyLib;
using Innangard;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>Loads the plug-ins once, as the example does, with Ukrainian saved.</summary>
public sealed class Loaded
{
  public readonly bool UkrainianAfterStart;

  public Loaded()
  {
    Loader.Load("Ukrainian");
    // The flag is read here, straight after loading, because later tests change it.
    UkrainianAfterStart = LiteralTranslations.Ukrainian;
  }
}

public class PluginTests(Loaded loaded) : IClassFixture<Loaded>
{
  private static readonly Localization Game = Localization.instance;

  [Fact]
  public void StartTakesTheSavedLanguage() => Assert.True(loaded.UkrainianAfterStart);

  [Fact]
  public void SetupLanguageFillsOnlyUkrainian()
  {
    Game.SetupLanguage("Ukrainian");
    // Loader gives Ukrainian only Деревина and leaves stone in English, so Камінь and Троль are
    // expected to come from the loaded plug-ins.
    Assert.Equal("Деревина, Камінь, Троль", Game.Localize("$wood, $stone, $enemy_troll"));
    Game.SetupLanguage("English");
    Assert.Equal("Wood, Stone, Troll", Game.Localize("$wood, $stone, $enemy_troll"));
  }

  [Fact]
  public void LanguageChangeSetsTheFlagUntilOnDestroy()
  {
    Game.SetLanguage("English");
    Assert.False(LiteralTranslations.Ukrainian);
    Game.SetLanguage("Ukrainian");
    Assert.True(LiteralTranslations.Ukrainian);
    // The event's backing field shares its name; its handlers are saved so the restore below keeps
    // later language changes reaching them.
    var handlers = typeof(Localization).GetField(nameof(Localization.OnLanguageChange), BindingFlags.NonPublic | BindingFlags.Static);
    var attached = handlers.GetValue(null);
    Loader.Call(Chainloader.PluginInfos["calvetro.cysalin"].Instance, "OnDestroy");
    Game.SetLanguage("English");
    // After OnDestroy, switching to English is expected to leave the flag unchanged.
    Assert.True(LiteralTranslations.Ukrainian);
    handlers.SetValue(null, attached);
  }

  [Fact]
  public void StartScreenAppliesTheSelectedLanguage()
  {
    PlayerPrefs.SetString("language", "English");
    // Both the saved language and the game's words are English, so the start screen has to read
    // the language from PlayerPrefs itself.
    Game.SetupLanguage("English");
    LiteralTranslations.Ukrainian = true;
    new FejdStartup().SetupGui();
    Assert.False(LiteralTranslations.Ukrainian);
    Assert.Equal("Stone", Game.Localize("$stone"));
    Assert.Equal("Gate", InnangardLocalization.Translate("innangard_gate"));
    PlayerPrefs.SetString("language", "Ukrainian");
    new FejdStartup().SetupGui();
    Assert.True(LiteralTranslations.Ukrainian);
    Assert.Equal("Камінь", Game.Localize("$stone"));
    Assert.Equal("Брама", InnangardLocalization.Translate("innangard_gate"));
  }

  [Fact]
  public void InnangardFileGainsUkrainianWords()
  {
    Assert.Equal("Брама", InnangardLocalization.ReadLanguageFile("Ukrainian")["innangard_gate"]);
    Assert.Equal("Gate", InnangardLocalization.ReadLanguageFile("English")["innangard_gate"]);
    var file = Path.Combine(AppContext.BaseDirectory, "Languages", "Ukrainian.json");
    File.WriteAllText(file, """{ "innangard_gate": "Ворота" }""");
    try
    {
      var words = InnangardLocalization.ReadLanguageFile("Ukrainian");
      Assert.Equal(["Ворота", "Рунічний стіл"], [words["innangard_gate"], words["innangard_rune_table"]]);
    }
    finally
    {
      File.Delete(file);
    }
  }

  [Fact]
  public void BossMessagesUseTheListedUkrainian()
  {
    Game.SetupLanguage("Ukrainian");
    LiteralTranslations.Ukrainian = true;
    Assert.Equal("Троль прокидається", ExtendedBossesPlugin.L("{0} awakens", "$enemy_troll"));
    // Only listed templates are translated: flees stays English, while $enemy_troll is still
    // localized.
    Assert.Equal("Троль flees", ExtendedBossesPlugin.L("{0} flees", "$enemy_troll"));
    LiteralTranslations.Ukrainian = false;
    Assert.Equal("Троль awakens", ExtendedBossesPlugin.L("{0} awakens", "$enemy_troll"));
  }

  [Fact]
  public void LiteralsFollowTheFlagWithOnePatch()
  {
    LiteralTranslations.Ukrainian = true;
    Assert.Equal("Вівтар готовий", ExtendedBossesPlugin.AltarHint(true));
    LiteralTranslations.Ukrainian = false;
    Assert.Equal("The altar is ready", ExtendedBossesPlugin.AltarHint(true));
    // Exactly one transpiler is expected on AltarHint.
    Assert.Single(Harmony.GetPatchInfo(typeof(ExtendedBossesPlugin).GetMethod("AltarHint")).Transpilers);
  }
}
