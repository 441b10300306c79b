/*
 * Scales the player's stamina costs by the Exertion cost multipliers. Most patches multiply a game
 * field in a prefix, keep what CostRules.Scale returns in Harmony's __state and hand it to
 * CostRules.Restore in a finalizer. Harmony runs a finalizer even when the original method throws,
 * so the scaled value lasts only for that one call. The attack patch scales the returned cost in a
 * postfix instead. Each Prepare tells Harmony whether to apply its patch at all; when it returns
 * false the game method stays untouched.
 */
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
public static class BlockCostPatch
{
  public static bool Prepare() => Customized.Any(Settings.BlockCost);

  [HarmonyPrefix]
  public static void Prefix(Humanoid __instance, out ScaledFields __state)
  {
    // Non-players keep the default state, and their block drain is never scaled.
    __state = default;
    if (__instance is Player)
      __state = CostRules.Scale(
        ref __instance.m_blockStaminaDrain,
        NativeFeastMaster.Value(Settings.BlockCost));
  }

  [HarmonyFinalizer]
  public static void Finalizer(Humanoid __instance, ScaledFields __state)
    => CostRules.Restore(ref __instance.m_blockStaminaDrain, __state);
}

/// <summary>
/// Weapon and tool swings; a safe area makes them free.
/// </summary>
[HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackStamina))]
public static class AttackCostPatch
{
  public static bool Prepare() => Customized.Any(Settings.AttackCost) ||
                                  SafeStamina.Applies(SafeStaminaAction.Attacks);

  [HarmonyPostfix]
  public static void Postfix(Attack __instance, ref float __result)
  {
    // The swing cost is multiplied by Attack Cost before SafeStamina.Cost sees it; a cost of 10
    // with Attack Cost 0.5 reaches it as 5.
    if (__instance.m_character is Player player)
      __result = SafeStamina.Cost(
        player,
        SafeStaminaAction.Attacks,
        __result * NativeFeastMaster.Value(Settings.AttackCost));
  }
}

/// <summary>
/// Placing with the hammer, hoe or cultivator; the tool's stamina is scaled only for this call.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
public static class ToolCostPatch
{
  public static bool Prepare() => Customized.Any(Settings.ToolCost) ||
                                  SafeStamina.Applies(SafeStaminaAction.Build);

  [HarmonyPrefix]
  public static void Prefix(Player __instance, bool takeInput, out ScaledFields __state)
  {
    __state = default;
    var tool = __instance.GetRightItem();
    // Without input or a right-hand item nothing is scaled, and the state stays default for the
    // finalizer.
    if (!takeInput || tool is null)
      return;
    // Here SafeStamina.Cost receives the multiplier itself rather than a cost, and its result
    // scales the tool's attack stamina.
    __state = CostRules.Scale(
      ref tool.m_shared.m_attack.m_attackStamina,
      SafeStamina.Cost(__instance, SafeStaminaAction.Build, NativeFeastMaster.Value(Settings.ToolCost)));
  }

  [HarmonyFinalizer]
  public static void Finalizer(Player __instance, ScaledFields __state)
  {
    // The tool is fetched again here; with nothing in the right hand, the finalizer restores
    // nothing.
    var tool = __instance.GetRightItem();
    if (tool is not null)
      CostRules.Restore(ref tool.m_shared.m_attack.m_attackStamina, __state);
  }
}

[HarmonyPatch(typeof(FishingFloat), nameof(FishingFloat.FixedUpdate))]
public static class FishingCostPatch
{
  public static bool Prepare() => Customized.Any(Settings.FishingCost);

  [HarmonyPrefix]
  public static void Prefix(FishingFloat __instance, out ScaledFields __state)
    => __state = CostRules.Scale(
      ref __instance.m_pullStaminaUse,
      NativeFeastMaster.Value(Settings.FishingCost));

  [HarmonyFinalizer]
  public static void Finalizer(FishingFloat __instance, ScaledFields __state)
    => CostRules.Restore(ref __instance.m_pullStaminaUse, __state);
}

/// <summary>
/// A hooked fish's drain, both while it swims and while it tries to escape.
/// </summary>
[HarmonyPatch(typeof(Fish), nameof(Fish.FixedUpdate))]
public static class FishStaminaUsePatch
{
  public static bool Prepare() => Customized.Any(Settings.FishCost);

  [HarmonyPrefix]
  public static void Prefix(Fish __instance, out ScaledFields __state)
    => __state = CostRules.Scale(
      ref __instance.m_staminaUse,
      ref __instance.m_escapeStaminaUse,
      NativeFeastMaster.Value(Settings.FishCost));

  [HarmonyFinalizer]
  public static void Finalizer(Fish __instance, ScaledFields __state)
    => CostRules.Restore(
      ref __instance.m_staminaUse,
      ref __instance.m_escapeStaminaUse,
      __state);
}

[HarmonyPatch(typeof(SE_Harpoon), nameof(SE_Harpoon.UpdateStatusEffect))]
public static class HarpoonCostPatch
{
  public static bool Prepare() => Customized.Any(Settings.HarpoonCost);

  [HarmonyPrefix]
  public static void Prefix(SE_Harpoon __instance, out ScaledFields __state)
    => __state = CostRules.Scale(
      ref __instance.m_staminaDrain,
      NativeFeastMaster.Value(Settings.HarpoonCost));

  [HarmonyFinalizer]
  public static void Finalizer(SE_Harpoon __instance, ScaledFields __state)
    => CostRules.Restore(ref __instance.m_staminaDrain, __state);
}
