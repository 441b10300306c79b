/*
 * Harmony postfixes add perk lines to the hover text of crafting stations, cooking stations and
 * fermenters. Each postfix reads a cook level, passes it to the matching Perks methods, and
 * formats the results as percentages through LarderText. Station hovers use the local cook level.
 * A fermenter holding content uses the level stored in its ZDO. The fermenter hover may also get a
 * remaining-time line.
 */
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class KitchenHover
{
    [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.GetHoverText))]
    static class Crafting
    {
        [HarmonyPostfix]
        static void Postfix(CraftingStation __instance, ref string __result)
        {
            // Non-kitchen stations and empty hover text are left untouched, so a blank prompt
            // never gains a perk line.
            if (!Kitchen.IsKitchen(__instance) || string.IsNullOrEmpty(__result)) return;
            float level = CookLevel.Local();
            // Chances are fractions shown as percentages: 0.1 is displayed as 10.
            __result += "\n" + LarderText.Format("crafting_perks",
                Perks.ExtraFoodChance(level) * 100f,
                Perks.IngredientSaveChance(level) * 100f);
        }
    }

    [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.GetHoverText))]
    static class Station
    {
        [HarmonyPostfix]
        static void Postfix(CookingStation __instance, ref string __result)
        {
            if (!Kitchen.IsKitchen(__instance) || string.IsNullOrEmpty(__result)) return;
            float level = CookLevel.Local();
            // Speed is a multiplier shown as a percentage gain: 1.25 gives 25.
            __result += "\n" + LarderText.Format("cooking_perks",
                (Perks.CookingSpeed(level) - 1f) * 100f,
                Perks.ExtraBurnTime(level) * 100f);
        }
    }

    [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetHoverText))]
    static class Barrel
    {
        [HarmonyPostfix]
        static void Postfix(Fermenter __instance, ref string __result)
        {
            if (!NativeCooking.Active || string.IsNullOrEmpty(__result)) return;
            // A valid barrel with content reads its level from the ZDO through FermenterBase. An
            // empty or invalid barrel falls back to the local cook level.
            float level = __instance.m_nview != null && __instance.m_nview.IsValid()
                && __instance.GetContent() != 0
                ? FermenterBase.GetLevel(__instance.m_nview.GetZDO()) : CookLevel.Local();
            __result += "\n" + LarderText.Format("fermenting_perks",
                (Perks.FermentingSpeed(level) - 1f) * 100f);
            AppendTimer(__instance, ref __result);
        }
        static void AppendTimer(Fermenter barrel, ref string text)
        {
            /*
              * The remaining-time line is added only while a brew is
              * actually fermenting and the hover string already names
              * the output item.
              */
            if (barrel.m_nview == null || !barrel.m_nview.IsValid() || barrel.GetContent() == 0
                || Localization.instance == null
                || !PrivateArea.CheckAccess(barrel.transform.position, 0f, false, false)) return;
            string outputName = Localization.instance.Localize(barrel.GetContentName());
            // If the output name is empty or missing from the text, the index is -1 and no timer
            // line is added.
            int idx = string.IsNullOrEmpty(outputName) ? -1
                : text.IndexOf(outputName, System.StringComparison.Ordinal);
            if (idx < 0 || DisplaySettings.FermenterTimer == null
                || !DisplaySettings.FermenterTimer.Value
                || !barrel.m_hasRoof || barrel.m_exposed
                || barrel.GetStatus() != Fermenter.Status.Fermenting) return;
            // The countdown combines elapsed fermentation time, the effective duration and the
            // barrel's speed multiplier.
            string remaining = Cooking.FermentCountdown.Format(barrel.GetFermentationTime(),
                Runtime.Adopted.FeastMaster.FermentationTimePatch.EffectiveDuration(barrel),
                FermenterSpeed.Multiplier(barrel));
            // A null countdown adds nothing.
            if (remaining != null) text += $"\n{LarderText.Format("fermenter_remaining", remaining)}";
        }
    }
}
