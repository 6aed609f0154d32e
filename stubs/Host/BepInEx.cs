// Stand-in for the BepInEx plug-in loader: only the members that CysaLin and its host call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
  public abstract class BaseUnityPlugin : MonoBehaviour
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class BepInPlugin : Attribute
  {
    public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

    public string GUID { get; }
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class BepInDependency : Attribute
  {
    public BepInDependency(string DependencyGUID, DependencyFlags Flags)
    {
    }

    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
  }

  public sealed class PluginInfo
  {
    public BaseUnityPlugin Instance { get; set; }
  }
}

namespace BepInEx.Bootstrap
{
  public static class Chainloader
  {
    /// <summary>The loaded plug-ins, keyed by their BepInPlugin GUID.</summary>
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
  }
}
