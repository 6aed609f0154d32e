// Stand-in for the ExtendedBosses add-on: its message lookup and one method with English literals.
using System.Runtime.CompilerServices;
using BepInEx;

namespace ExtendedBosses;

[BepInPlugin("j1ga.extendedbosses", "ExtendedBosses", "1.0.0")]
public sealed class ExtendedBossesPlugin : BaseUnityPlugin
{
  /// <summary>Formats the message template key with args, then localizes its $words.</summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string L(string key, params string[] args) => Localization.instance.Localize(string.Format(key, args));

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string AltarHint(bool ready) => ready ? "The altar is ready" : "Offer a trophy to summon the boss";
}
