/*
 * Two player patches: one scales the drowning damage players take, the other turns the food heal
 * into a continuous heal spread across frames.
 */
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

[HarmonyPatch(typeof(Character), nameof(Character.Damage))]
public static class DrowningDamagePatch
{
  public static bool Prepare()
  {
    return Customized.Any(Settings.DrowningDamage) ||
           SafeStamina.Applies(SafeStaminaAction.Swim);
  }

  [HarmonyPrefix]
  public static void Prefix(Character __instance, HitData hit)
  {
    if (hit is not { m_hitType: HitData.HitType.Drowning } ||
        __instance is not Player player)
      return;

    // Protected players take no drowning damage; otherwise damage is multiplied by the setting
    // clamped at 0, so 0.5 halves it and a negative value removes it.
    hit.m_damage.m_damage *=
      SafeStamina.ProtectsFromDrowning(player)
        ? 0f
        : Mathf.Max(0f, NativeFeastMaster.Value(Settings.DrowningDamage));
  }
}

[HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
public static class ContinuousFoodHealingPatch
{
  const float TickSeconds = 10f;

  public static bool Prepare()
  {
    return Customized.Any(Settings.ContinuousFoodHealing);
  }

  [HarmonyPrefix]
  public static void Prefix(Player __instance, float dt, bool forceUpdate)
  {
    if (forceUpdate || dt <= 0f ||
        !NativeFeastMaster.Value(Settings.ContinuousFoodHealing))
      return;

    // The regen timer is reset on every update while this is on, and the heal is spread across
    // frames at one 10-second tick's worth per 10 seconds. For example, foods totalling 3 regen
    // with modifier 1 and dt 0.02 heal 3 * 0.02 / 10 = 0.006 per frame.
    __instance.m_foodRegenTimer = 0f;
    var healthRegen = RegenPerTick(__instance);
    if (healthRegen > 0f)
      __instance.Heal(healthRegen * dt / TickSeconds, false);
  }

  static float RegenPerTick(Player player)
  {
    var healthRegen = 0f;
    foreach (var food in player.m_foods)
      healthRegen += food.m_item.m_shared.m_foodRegen;
    if (healthRegen <= 0f)
      return 0f;

    var modifier = 1f;
    // Status effects can scale the summed regen through the modifier, which starts at 1.
    player.m_seman.ModifyHealthRegen(ref modifier);
    return healthRegen * modifier;
  }
}
