/*
 * Overrides the player's base health and base stamina with configured values and adds skill-based
 * stamina while Player.GetTotalFoodValue runs. On every call the prefix writes the configured
 * bases into the player's fields and keeps the game's own values per player. The postfix adds a
 * bonus to the stamina result for each configured skill. When a base setting is no longer
 * customized, the kept value goes back into the field. RestoreAll writes back the kept values for
 * each listed player and then forgets that player.
 */
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

[HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
public static class BaseValuesPatch
{
  public static bool Prepare()
    => Customized.Any(Settings.BaseHealth, Settings.BaseStamina, Settings.RunSkillStamina, Settings.JumpSkillStamina, Settings.SneakSkillStamina, Settings.SwimSkillStamina, Settings.FishingSkillStamina);

  public static void Removed() => BaseOriginals.RestoreAll();

  [HarmonyPrefix]
  public static void Prefix(Player __instance) => BaseOriginals.Write(__instance);

  [HarmonyPostfix]
  public static void Postfix(Player __instance, ref float stamina)
    => stamina += SkillBonus(__instance);

  public static float SkillBonus(Player player)
    => Bonus(player, Skills.SkillType.Run, NativeFeastMaster.Value<float>(Settings.RunSkillStamina))
     + Bonus(player, Skills.SkillType.Jump, NativeFeastMaster.Value<float>(Settings.JumpSkillStamina))
     + Bonus(player, Skills.SkillType.Sneak, NativeFeastMaster.Value<float>(Settings.SneakSkillStamina))
     + Bonus(player, Skills.SkillType.Swim, NativeFeastMaster.Value<float>(Settings.SwimSkillStamina))
     + Bonus(player, Skills.SkillType.Fishing, NativeFeastMaster.Value<float>(Settings.FishingSkillStamina));

  /// <summary>
  /// The setting is the bonus at full skill, scaled by the skill factor; 20 with a factor of 0.5
  /// adds 10 stamina. A zero setting skips the skill lookup.
  /// </summary>
  private static float Bonus(Player player, Skills.SkillType skill, float atSkill100)
    => atSkill100 == 0.0f ? 0.0f : atSkill100 * player.GetSkillFactor(skill);
}

public static class BaseOriginals
{
  /// <summary>
  /// The keys are held weakly, so an entry disappears with its Player and never keeps it alive.
  /// </summary>
  private static readonly ConditionalWeakTable<Player, Kept> kept = new ConditionalWeakTable<Player, Kept>();

  private sealed class Kept
  {
    public float? Health;
    public float? Stamina;
  }

  public static void Write(Player player)
  {
    Kept k = kept.GetOrCreateValue(player);
    k.Health = Replace(ref player.m_baseHP, Settings.BaseHealth, k.Health);
    k.Stamina = Replace(ref player.m_baseStamina, Settings.BaseStamina, k.Stamina);
  }

  private static float? Replace(ref float field, ConfigEntry<float> setting, float? own)
  {
    if (Customized.Any(setting))
    {
      // The first override keeps the field's value; later calls return the kept value rather than
      // the already replaced field.
      float current = own ?? field;
      field = NativeFeastMaster.Value<float>(setting);
      return current;
    }
    if (own.HasValue)
      field = own.Value;
    return null;
  }

  public static void RestoreAll()
  {
    foreach (Player player in Player.s_players)
    {
      if (player == null || !kept.TryGetValue(player, out Kept k))
        continue;
      if (k.Health.HasValue)
        player.m_baseHP = k.Health.Value;
      if (k.Stamina.HasValue)
        player.m_baseStamina = k.Stamina.Value;
      kept.Remove(player);
    }
  }
}
