using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// The cook level of each slot, kept on the station's ZDO under larder_level&lt;slot&gt;. A slot's
/// level lives as long as its item: emptying the slot clears it.
/// </summary>
public static class StationSlots
{
    public static float Level(ZDO zdo, int slot) => FermenterBase.Sanitize(Keys.ReadFloat(zdo, Key(slot)));

    public static void SetLevel(ZDO zdo, int slot, float level) =>
        zdo.Set(Key(slot).GetStableHashCode(), FermenterBase.Sanitize(level));

    private static string Key(int slot) => Keys.SlotLevel + slot;

    [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.SetSlot))]
    private static class Emptied
    {
        [HarmonyPostfix]
        private static void Postfix(CookingStation __instance, int slot, string itemName)
        {
            var view = __instance.m_nview;
            if (itemName != "" || view == null || !view.IsValid() || !view.IsOwner()) return;
            // An unchanged 0 is not set again.
            if (Level(view.GetZDO(), slot) != 0f) SetLevel(view.GetZDO(), slot, 0f);
        }
    }
}
