using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// A food can be eaten again once its remaining time is below the threshold's share of its
/// duration; the game's share is one half. Eat Anything allows it below the complete duration.
/// </summary>
[HarmonyPatch(typeof(Player.Food), nameof(Player.Food.CanEatAgain))]
public static class EatAgainPatch
{
  public static bool Prepare()
  {
    return Customized.Any(Settings.EatAgainThreshold) || NativeFeastMaster.EatAnything;
  }

  [HarmonyPrefix]
  public static bool Prefix(Player.Food __instance, ref bool __result)
  {
    var threshold = NativeFeastMaster.EatAnything
      ? 1f
      : NativeFeastMaster.Value(Settings.EatAgainThreshold);
    __result = __instance.m_time < __instance.m_item.m_shared.m_foodBurnTime * threshold;
    return false;
  }
}

/// <summary>
/// Recomputes each food's values from the Degradation Curve: the share left of a food's health,
/// stamina and eitr is its remaining time share raised to the curve, 0.3 in the game. Endless Food
/// holds the timers.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
public static class PlayerFoodDegradationPatch
{
  public static bool Prepare()
  {
    return Customized.Any(Settings.DegradationCurve) || NativeFeastMaster.EndlessFood;
  }

  /// <summary>
  /// A held food's timer is lifted out of reach for the update, so the game neither shortens nor
  /// drops it, and put back afterwards.
  /// </summary>
  [HarmonyPrefix]
  public static void Prefix(Player __instance, out (Player.Food food, float time)[] __state)
  {
    __state = null;
    if (!NativeFeastMaster.EndlessFood)
      return;
    var foods = __instance.m_foods;
    __state = new (Player.Food, float)[foods.Count];
    for (var index = 0; index < foods.Count; index++)
    {
      __state[index] = (foods[index], foods[index].m_time);
      foods[index].m_time = float.MaxValue;
    }
  }

  [HarmonyPostfix]
  public static void Postfix(Player __instance, (Player.Food food, float time)[] __state)
  {
    if (__state is not null)
      foreach (var (food, time) in __state)
        food.m_time = time;
    else if (!Customized.Any(Settings.DegradationCurve))
      return;
    var curve = NativeFeastMaster.Value(Settings.DegradationCurve);
    foreach (var food in __instance.m_foods)
    {
      var shared = food.m_item.m_shared;
      var left = shared.m_foodBurnTime > 0
        ? (float)Math.Pow(Mathf.Clamp01(food.m_time / shared.m_foodBurnTime), curve)
        : 0f;
      food.m_health = shared.m_food * left;
      food.m_stamina = shared.m_foodStamina * left;
      food.m_eitr = shared.m_foodEitr * left;
    }
  }
}

/// <summary>
/// The game holds three foods; the slot patches put the configured count in place of that three.
/// </summary>
static class FoodSlotLimit
{
  const int GameSlots = 3;

  internal static IEnumerable<CodeInstruction> Replace(
    IEnumerable<CodeInstruction> instructions,
    string slots)
  {
    var method = AccessTools.Method(typeof(FoodSlotLimit), slots);
    foreach (var instruction in instructions)
    {
      if (instruction.LoadsConstant(GameSlots))
      {
        instruction.opcode = OpCodes.Call;
        instruction.operand = method;
      }
      yield return instruction;
    }
  }

  static int Configured() => NativeFeastMaster.Value(Settings.FoodSlots);

  /// <summary>
  /// Under Eat Anything the slots never report full.
  /// </summary>
  static int Checked() => NativeFeastMaster.EatAnything ? int.MaxValue : Configured();
}

[HarmonyPatch(typeof(Player), nameof(Player.CanEat))]
public static class FoodSlotsCanEatPatch
{
  public static bool Prepare()
  {
    return Customized.Any(Settings.FoodSlots) || NativeFeastMaster.EatAnything;
  }

  [HarmonyTranspiler]
  public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
  {
    return FoodSlotLimit.Replace(instructions, "Checked");
  }
}

[HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
public static class FoodSlotsEatPatch
{
  public static bool Prepare()
  {
    return Customized.Any(Settings.FoodSlots);
  }

  [HarmonyTranspiler]
  public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
  {
    return FoodSlotLimit.Replace(instructions, "Configured");
  }
}
