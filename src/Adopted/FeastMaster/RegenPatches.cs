using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyStaminaRegen))]
public static class StaminaRegenMultiplierPatch
{
  /// <summary>
  /// The game's own factor while blocking; the setting replaces it.
  /// </summary>
  const float NativeBlocking = 0.8f;

  /// <summary>
  /// Also installed for the restricted and safe-area regeneration, which read the multiplier
  /// recorded here.
  /// </summary>
  public static bool Prepare() => Customized.Any(
    Settings.StaminaRegenMultiplier,
    Settings.SneakSkillRegenBonus,
    Settings.BlockingStaminaRegen) || FoodVigor.Any() || SafeStamina.Enabled ||
    ChangedRules.RestrictedRegen;

  [HarmonyPostfix]
  public static void Postfix(SEMan __instance, ref float staminaMultiplier)
  {
    if (__instance.m_character is Player player)
      staminaMultiplier *= Factor(player);
    StaminaCapture.Seen(__instance, staminaMultiplier);
  }

  /// <summary>
  /// Food vigor and the sneak bonus add up by multiplying: a sneak bonus of 50 at sneak skill 0.5
  /// gives 1.25 while crouching.
  /// </summary>
  public static float Factor(Player player)
  {
    var factor = NativeFeastMaster.Value(Settings.StaminaRegenMultiplier) *
                 FoodVigor.StaminaMultiplier(player);
    var sneakBonus = NativeFeastMaster.Value(Settings.SneakSkillRegenBonus);
    if (sneakBonus != 0f && player.IsCrouching())
      factor *= 1f + sneakBonus / 100f * player.GetSkillFactor(Skills.SkillType.Sneak);
    if (player.IsBlocking())
      factor *= NativeFeastMaster.Value(Settings.BlockingStaminaRegen) / NativeBlocking;
    return factor;
  }
}

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyEitrRegen))]
public static class EitrRegenMultiplierPatch
{
  public static bool Prepare() => Customized.Any(Settings.EitrRegenMultiplier) || FoodVigor.Any();

  [HarmonyPostfix]
  public static void Postfix(SEMan __instance, ref float eitrMultiplier)
  {
    if (__instance.m_character is Player player)
      eitrMultiplier *= NativeFeastMaster.Value(Settings.EitrRegenMultiplier) *
                        FoodVigor.EitrMultiplier(player);
  }
}

/// <summary>
/// Spending stamina starts the configured delay instead of the player's own.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.UseStamina))]
public static class StaminaRegenDelayPatch
{
  public static bool Prepare() => Customized.Any(Settings.StaminaRegenDelay);

  [HarmonyPrefix]
  public static void Prefix(Player __instance, out float __state)
  {
    __state = __instance.m_staminaRegenDelay;
    __instance.m_staminaRegenDelay = Mathf.Max(0f, NativeFeastMaster.Value(Settings.StaminaRegenDelay));
  }

  [HarmonyFinalizer]
  public static void Finalizer(Player __instance, float __state)
    => __instance.m_staminaRegenDelay = __state;
}

[HarmonyPatch(typeof(Player), nameof(Player.UseEitr))]
public static class EitrRegenDelayPatch
{
  public static bool Prepare() => Customized.Any(Settings.EitrRegenDelay);

  [HarmonyPrefix]
  public static void Prefix(Player __instance, out float __state)
  {
    __state = __instance.m_eitrRegenDelay;
    __instance.m_eitrRegenDelay = Mathf.Max(0f, NativeFeastMaster.Value(Settings.EitrRegenDelay));
  }

  [HarmonyFinalizer]
  public static void Finalizer(Player __instance, float __state)
    => __instance.m_eitrRegenDelay = __state;
}
