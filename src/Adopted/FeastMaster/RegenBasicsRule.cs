using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Sets the player's base regeneration for one UpdateStats call: First holds stamina, Second eitr.
/// </summary>
public static class RegenBasicsRule
{
  public static bool Rules() => Customized.Any(
    Settings.RegenPerExtraStaminaPoint,
    Settings.CountFoodStaminaOnly,
    Settings.StaminaRegenCurveStrength,
    Settings.StaminaRegenCurvePivot,
    Settings.EitrRegenCurveStrength,
    Settings.EitrRegenCurvePivot);

  /// <summary>
  /// Example: base regen 6, 40 extra stamina at 0.05 per point, curve 1 gives 8.
  /// </summary>
  public static ScaledGroup Scale(Player player)
  {
    var saved = default(ScaledGroup);
    var maxStamina = player.GetMaxStamina();
    if (maxStamina > 0f)
    {
      saved.First = new ScaledFields { Set = true, First = player.m_staminaRegen };
      player.m_staminaRegen = (player.m_staminaRegen + ExtraRegen(player, maxStamina)) *
                              RegenCurve.Factor(
                                player.m_stamina / maxStamina,
                                NativeFeastMaster.Value(Settings.StaminaRegenCurveStrength),
                                NativeFeastMaster.Value(Settings.StaminaRegenCurvePivot));
    }
    var maxEitr = player.GetMaxEitr();
    if (maxEitr > 0f)
      saved.Second = CostRules.Scale(
        ref player.m_eiterRegen,
        RegenCurve.Factor(
          player.m_eitr / maxEitr,
          NativeFeastMaster.Value(Settings.EitrRegenCurveStrength),
          NativeFeastMaster.Value(Settings.EitrRegenCurvePivot)));
    return saved;
  }

  public static void Restore(Player player, ScaledGroup saved)
  {
    CostRules.Restore(ref player.m_staminaRegen, saved.First);
    CostRules.Restore(ref player.m_eiterRegen, saved.Second);
  }

  /// <summary>
  /// Extra stamina is the maximum above the base, or only what food gives.
  /// </summary>
  static float ExtraRegen(Player player, float maxStamina)
  {
    var perPoint = NativeFeastMaster.Value(Settings.RegenPerExtraStaminaPoint);
    if (perPoint == 0f)
      return 0f;
    var extra = 0f;
    if (NativeFeastMaster.Value(Settings.CountFoodStaminaOnly))
      foreach (var food in player.m_foods)
        extra += food.m_stamina;
    else
      extra = maxStamina - player.m_baseStamina;
    return perPoint * Mathf.Max(0f, extra);
  }
}
