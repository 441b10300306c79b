using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// Tapping a ready fermenter gives the tapping cook Cooking experience for the brew, scaled as a
/// dish of one batch, with the brew's first tap counting as a discovery.
/// </summary>
public static class FermenterXp
{
    private static void Tapped(Player player, Fermenter.ItemConversion brew)
    {
        var begun = XpScope.Begin(brew.m_to.m_itemData, brew.m_to.name, 1);
        try
        {
            XpScaling.RaiseScaled(player, XpScaling.Apply(player, 1f));
        }
        finally
        {
            XpScope.End(begun);
        }
    }

    [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Interact))]
    private static class TapPatch
    {
        // The brew is read before the tap empties the barrel; only the local player's tap counts.
        [HarmonyPrefix]
        private static void Prefix(Fermenter __instance, Humanoid user, out Fermenter.ItemConversion __state)
        {
            __state = user is Player player && player == Player.m_localPlayer
                && __instance.GetStatus() == Fermenter.Status.Ready
                ? __instance.GetConversion(__instance.GetContent()) : null;
        }

        [HarmonyPostfix]
        private static void Postfix(Humanoid user, bool __result, Fermenter.ItemConversion __state)
        {
            if (__result && __state?.m_to != null) Tapped((Player)user, __state);
        }
    }
}
