using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public static class CostRules
{
  /// <summary>
  /// A living enemy this close keeps the player in combat.
  /// </summary>
  public const float CombatRange = 30f;

  public static bool InCombat(Player player)
  {
    var here = player.transform.position;
    foreach (var other in Character.GetAllCharacters())
      if (other != null && !ReferenceEquals(other, player) && !other.IsDead() &&
          Vector3.Distance(here, other.transform.position) <= CombatRange &&
          BaseAI.IsEnemy(player, other))
        return true;
    return false;
  }

  /// <summary>
  /// The out-of-combat multiplier applies only while no enemy is in range; in combat it is 1.
  /// </summary>
  public static float OutOfCombatFactor(Player player, float outOfCombatMultiplier)
    => outOfCombatMultiplier == 1f || InCombat(player) ? 1f : outOfCombatMultiplier;

  /// <summary>
  /// Skill Discount is the percent taken off at skill 100: 50 at skill factor 0.5 gives 0.75.
  /// </summary>
  public static float SkillDiscountFactor(Player player, Skills.SkillType skill)
  {
    var percent = Mathf.Clamp(NativeFeastMaster.Value(Settings.SkillDiscount), 0f, 100f);
    return percent == 0f ? 1f : 1f - percent / 100f * player.GetSkillFactor(skill);
  }

  public static bool SneakingIsFree(Player player)
    => NativeFeastMaster.Value(Settings.FreeSneakingWithoutEnemies) && !InCombat(player);

  public static ScaledFields Scale(ref float field, float factor)
  {
    var saved = new ScaledFields { Set = true, First = field };
    field *= factor;
    return saved;
  }

  public static ScaledFields Scale(ref float first, ref float second, float factor)
  {
    var saved = new ScaledFields { Set = true, First = first, Second = second };
    first *= factor;
    second *= factor;
    return saved;
  }

  public static void Restore(ref float field, ScaledFields saved)
  {
    if (saved.Set)
      field = saved.First;
  }

  public static void Restore(ref float first, ref float second, ScaledFields saved)
  {
    if (!saved.Set)
      return;
    first = saved.First;
    second = saved.Second;
  }
}
