/*
 * Harmony postfixes the five-argument GetTooltip overload and appends to the text it built;
 * Prepare applies the patch only when FoodVigor.Any() holds.
 */
using System.Globalization;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FoodHud;

/// <summary>
/// Adds a food's vigor and eitr vigor to its tooltip, one line each while above zero.
/// </summary>
[HarmonyPatch(
  typeof(ItemDrop.ItemData),
  nameof(ItemDrop.ItemData.GetTooltip),
  typeof(ItemDrop.ItemData),
  typeof(int),
  typeof(bool),
  typeof(float),
  typeof(int))]
public static class VigorTooltipPatch
{
  public static bool Prepare() => FoodVigor.Any();

  [HarmonyPostfix]
  public static void Postfix(ItemDrop.ItemData item, ref string __result)
  {
    // Without shared item data there is nothing to read, so the tooltip is left as the game built
    // it.
    if (item?.m_shared == null)
      return;
    __result += Line("food_vigor", FoodVigor.Stamina(item.m_shared)) +
                Line("food_eitr_vigor", FoodVigor.Eitr(item.m_shared));
  }

  private static string Line(string key, float vigor)
  {
    // Invariant culture with "0.#" gives 8 as "8" and 7.5 as "7.5"; zero or negative vigor adds
    // nothing.
    return vigor > 0.0f
      ? "\n" + LarderText.Format(key, vigor.ToString("0.#", CultureInfo.InvariantCulture))
      : "";
  }
}
