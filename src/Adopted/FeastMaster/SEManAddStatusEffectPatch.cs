/*
 * Puts a mead's configured numbers into the game's own SE_Stats only for the length of one
 * SEMan.AddStatusEffect call. The prefix saves seven fields and writes the configured ones, and
 * the finalizer writes the saved values back. The two must use the same field order.
 */
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// The mead's own status effect carries the configured values while the game copies it, so the
/// copy is set up with them; the originals go back right after.
/// </summary>
[HarmonyPatch(
  typeof(SEMan),
  nameof(SEMan.AddStatusEffect),
  typeof(StatusEffect),
  typeof(bool),
  typeof(int),
  typeof(float))]
public static class SEManAddStatusEffectPatch
{
  public static bool Prepare()
  {
    // Prepare reads FeastMasterData.Meads at patch time, so meads bound after patching do not
    // count here.
    if (Customized.Any(Settings.DurationModifier))
      return true;
    foreach (var mead in FeastMasterData.Meads)
      if (Customized.Any(mead.All))
        return true;
    return false;
  }

  [HarmonyPrefix]
  public static void Prefix(StatusEffect statusEffect, out float[] __state)
  {
    __state = null;
    if (statusEffect is not SE_Stats stats ||
        !FeastMasterData.TryGetMead(stats, out var mead))
      return;
    __state = Read(stats);
    // Duration is the mead's Duration times Duration Modifier, so 600 × 1.5 gives 900 seconds.
    // Each modifier gets its 1 back, so 0.5 is written as a multiplier of 1.5.
    Write(
      stats,
      NativeFeastMaster.Value(mead.Duration) *
      NativeFeastMaster.Value(Settings.DurationModifier),
      NativeFeastMaster.Value(mead.HealthOverTime),
      NativeFeastMaster.Value(mead.StaminaOverTime),
      NativeFeastMaster.Value(mead.EitrOverTime),
      1 + NativeFeastMaster.Value(mead.HealthRegenModifier),
      1 + NativeFeastMaster.Value(mead.StaminaRegenModifier),
      1 + NativeFeastMaster.Value(mead.EitrRegenModifier));
  }

  [HarmonyFinalizer]
  public static void Finalizer(StatusEffect statusEffect, float[] __state)
  {
    // A null state means the prefix wrote nothing. Harmony runs this finalizer even when
    // AddStatusEffect throws, so the template is never left changed.
    if (__state is not null && statusEffect is SE_Stats stats)
      Write(stats, __state[0], __state[1], __state[2], __state[3], __state[4], __state[5], __state[6]);
  }

  /// <summary>
  /// The order here matches Write's parameters, so the finalizer can pass indexes 0 to 6 straight
  /// through.
  /// </summary>
  static float[] Read(SE_Stats stats)
  {
    return new[]
    {
      stats.m_ttl, stats.m_healthOverTime, stats.m_staminaOverTime, stats.m_eitrOverTime,
      stats.m_healthRegenMultiplier, stats.m_staminaRegenMultiplier, stats.m_eitrRegenMultiplier
    };
  }

  static void Write(
    SE_Stats stats,
    float ttl,
    float health,
    float stamina,
    float eitr,
    float healthRegen,
    float staminaRegen,
    float eitrRegen)
  {
    stats.m_ttl = ttl;
    stats.m_healthOverTime = health;
    stats.m_staminaOverTime = stamina;
    stats.m_eitrOverTime = eitr;
    stats.m_healthRegenMultiplier = healthRegen;
    stats.m_staminaRegenMultiplier = staminaRegen;
    stats.m_eitrRegenMultiplier = eitrRegen;
  }
}
