using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Installs each managed patch class while its module allows it and its Prepare holds, and takes
/// it off otherwise. Harmony asks Prepare only at patch time, so it is asked again on every
/// refresh.
/// </summary>
public static class PatchSwitch
{
  /// <summary>
  /// Types added by other namespaces, before Initialize; each start adds its own again.
  /// </summary>
  static readonly List<Type> added = new();
  static readonly List<Type> managed = new();
  static readonly HashSet<Type> installed = new();
  static Harmony harmony;
  static bool dirty;

  public static void AddPatchTypes(IEnumerable<Type> types)
  {
    foreach (var type in types)
    {
      if (!added.Contains(type))
        added.Add(type);
      if (harmony is not null && !managed.Contains(type))
        managed.Add(type);
    }
    dirty = true;
  }

  /// <summary>
  /// Only this namespace is scanned: other namespaces' patches belong to other Harmony instances
  /// or are added explicitly.
  /// </summary>
  public static void Initialize(Harmony value, Assembly assembly)
  {
    harmony = value;
    managed.Clear();
    managed.AddRange(
      AccessTools.GetTypesFromAssembly(assembly)
        .Where(type => type.Namespace == typeof(PatchSwitch).Namespace &&
                       type.IsDefined(typeof(HarmonyPatch), false)));
    foreach (var type in added)
      if (!managed.Contains(type))
        managed.Add(type);
    dirty = true;
  }

  public static void MarkDirty()
  {
    dirty = true;
  }

  public static void Tick()
  {
    if (!dirty || harmony is null)
      return;
    dirty = false;
    foreach (var type in managed)
    {
      var wanted = NativeFeastMaster.AllowsPatch(type) && Prepare(type);
      if (wanted && !installed.Contains(type))
        Install(type);
      else if (!wanted && installed.Contains(type))
        Remove(type);
    }
  }

  public static void Shutdown()
  {
    foreach (var type in installed.ToArray())
      Remove(type);
    managed.Clear();
    added.Clear();
    harmony = null;
    dirty = false;
  }

  static bool Prepare(Type type)
  {
    var prepare = AccessTools.DeclaredMethod(type, "Prepare", Type.EmptyTypes);
    return prepare is null || (bool)prepare.Invoke(null, null);
  }

  static void Install(Type type)
  {
    try
    {
      harmony.CreateClassProcessor(type).Patch();
    }
    catch (Exception error)
    {
      // A class that fails to patch leaves none of its patches behind and is tried again on the
      // next refresh.
      Unpatch(type);
      NativeFeastMaster.Log?.Error(
        "Patch " + type.Name + " failed: " + error.GetBaseException().Message);
      return;
    }
    installed.Add(type);
    Call(type, "Installed");
  }

  static void Remove(Type type)
  {
    Unpatch(type);
    installed.Remove(type);
    Call(type, "Removed");
  }

  /// <summary>
  /// Takes off only this class's own patch methods, leaving other classes on the same method.
  /// </summary>
  static void Unpatch(Type type)
  {
    foreach (var original in harmony.GetPatchedMethods().ToArray())
    {
      var info = Harmony.GetPatchInfo(original);
      foreach (var patch in info.Prefixes
                 .Concat(info.Postfixes)
                 .Concat(info.Transpilers)
                 .Concat(info.Finalizers)
                 .Where(patch => patch.owner == harmony.Id &&
                                 patch.PatchMethod.DeclaringType == type)
                 .ToArray())
        harmony.Unpatch(original, patch.PatchMethod);
    }
  }

  static void Call(Type type, string name)
  {
    AccessTools.DeclaredMethod(type, name, Type.EmptyTypes)?.Invoke(null, null);
  }
}
