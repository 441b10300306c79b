/*
 * Shows or hides the timer text on HUD food slots according to the configured mode. After
 * Hud.UpdateFood, in any mode except Vanilla, each filled slot's timer is shown only when the mode
 * is Always. Removed shows the timers for eaten foods and hides the rest.
 */
using BepInEx.Configuration;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FoodHud;

[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateFood))]
public static class FoodTimersPatch
{
  public static bool Prepare() => Customized.Any(Settings.FoodTimersMode);

  public static void Removed()
  {
    if (Hud.instance?.m_foodTime == null)
      return;
    int number = Player.m_localPlayer == null ? 0 : Player.m_localPlayer.GetFoods().Count;
    for (int index = 0; index < Hud.instance.m_foodTime.Length; ++index)
      HudNumbers.Show(Hud.instance.m_foodTime[index], index < number);
  }

  [HarmonyPostfix]
  public static void Postfix(Hud __instance, Player player)
  {
    FoodTimers foodTimers = NativeFeastMaster.Value<FoodTimers>(Settings.FoodTimersMode);
    if (foodTimers == FoodTimers.Vanilla || __instance.m_foodTime == null)
      return;
    // The count is clamped so that having more foods than timer labels cannot index past the end
    // of the array.
    int count = Mathf.Min(player.GetFoods().Count, __instance.m_foodTime.Length);
    for (int index = 0; index < count; ++index)
      HudNumbers.Show(__instance.m_foodTime[index], foodTimers == FoodTimers.Always);
  }
}
