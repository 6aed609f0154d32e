/*
 * Swaps English string literals inside other loaded add-ons for Ukrainian ones. Install reads
 * Literals.json and finds each listed method. It then rewrites the method's code so every listed
 * literal is chosen at runtime by Select. Because the choice reads the Ukrainian flag on each
 * call, a language change takes effect without patching again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Bootstrap;
using HarmonyLib;
namespace CysaLin;

internal static class LiteralTranslations
{
  private static readonly Dictionary<MethodBase, Dictionary<string, string>> Targets = new();
  private static readonly MethodInfo SelectMethod = AccessTools.DeclaredMethod(typeof(LiteralTranslations), nameof(Select));

  private static readonly HarmonyMethod Transpiler =
    new(AccessTools.DeclaredMethod(typeof(LiteralTranslations), nameof(Replace)));

  internal static bool Ukrainian { get; set; }

  internal static void Install(Harmony harmony)
  {
    var sources = Plugin.ReadResource<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>("Literals.json");
    // Several plugins can share one assembly, so duplicates are removed before keying by name.
    // ToDictionary would throw on a repeated name.
    var plugins = Chainloader.PluginInfos.Values
      .Where(plugin => plugin.Instance)
      .Select(plugin => plugin.Instance.GetType().Assembly)
      .Distinct()
      .ToDictionary(assembly => assembly.GetName().Name, StringComparer.Ordinal);
    foreach (var source in sources)
    foreach (var name in source.Key.Split('|'))
    {
      if (!plugins.TryGetValue(name, out var assembly)) continue;
      foreach (var translations in source.Value)
      {
        // The key is split at its last dot. For example, "A.B.Run" gives type "A.B" and method
        // "Run".
        var index = translations.Key.LastIndexOf('.');
        var type = assembly.GetType(translations.Key.Substring(0, index));
        if (type == null) continue;
        var methodName = translations.Key.Substring(index + 1);
        // Every non-abstract overload with that name gets the same table. Targets.Add throws if a
        // method is listed a second time.
        foreach (var method in AccessTools.GetDeclaredMethods(type))
        {
          if (method.Name != methodName || method.IsAbstract) continue;
          Targets.Add(method, translations.Value);
          harmony.Patch(method, transpiler: Transpiler);
        }
      }
    }
  }

  private static IEnumerable<CodeInstruction> Replace(IEnumerable<CodeInstruction> instructions, MethodBase original)
  {
    // Targets must already hold this method, which Install ensures by adding it before patching.
    var translations = Targets[original];
    foreach (var instruction in instructions)
    {
      // The original ldstr is kept first, so any labels on it stay valid.
      yield return instruction;
      if (instruction.opcode == OpCodes.Ldstr &&
          instruction.operand is string english &&
          translations.TryGetValue(english, out var ukrainian))
      {
        // The stack now holds the English and Ukrainian strings. Select consumes both and leaves
        // one, so the stack depth is unchanged.
        yield return new CodeInstruction(OpCodes.Ldstr, ukrainian);
        yield return new CodeInstruction(OpCodes.Call, SelectMethod);
      }
    }
  }

  private static string Select(string english, string ukrainian)
  {
    return Ukrainian ? ukrainian : english;
  }
}
