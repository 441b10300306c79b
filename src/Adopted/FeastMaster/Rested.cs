using System.Runtime.CompilerServices;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Writes "Rested Duration" and "Rested Duration Per Comfort" onto each Rested effect before it
/// times itself, keeping the effect's own values to put back.
/// </summary>
public static class Rested
{
  static readonly ConditionalWeakTable<SE_Rested, Kept> kept = new();

  sealed class Kept
  {
    public float Base;
    public float PerComfort;
  }

  public static bool Changed() => Customized.Any(
    Settings.RestedDuration,
    Settings.RestedDurationPerComfort);

  public static void Write(SE_Rested effect)
  {
    if (!Changed())
    {
      if (kept.TryGetValue(effect, out var own))
        Put(effect, own);
      kept.Remove(effect);
      return;
    }
    // The first-seen values are kept; later calls find the configured ones in the fields.
    kept.GetValue(effect, e => new Kept { Base = e.m_baseTTL, PerComfort = e.m_TTLPerComfortLevel });
    effect.m_baseTTL = NativeFeastMaster.Value(Settings.RestedDuration);
    effect.m_TTLPerComfortLevel = NativeFeastMaster.Value(Settings.RestedDurationPerComfort);
  }

  public static void Reset()
  {
    foreach (var pair in kept)
      Put(pair.Key, pair.Value);
    kept.Clear();
  }

  static void Put(SE_Rested effect, Kept own)
  {
    effect.m_baseTTL = own.Base;
    effect.m_TTLPerComfortLevel = own.PerComfort;
  }
}

[HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.UpdateTTL))]
public static class RestedPatch
{
  public static bool Prepare() => Rested.Changed();

  public static void Removed() => Rested.Reset();

  [HarmonyPrefix]
  public static void Prefix(SE_Rested __instance) => Rested.Write(__instance);
}
