using System;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// Places a raw item at a kitchen station on its owner, with the level of the cook who added it.
/// The escrowed add calls ApplyAdd directly; larder_AddItem is the plain form of the same add.
/// </summary>
public static class StationRpc
{
    public static void RegisterOn(CookingStation station)
    {
        if (!Kitchen.IsKitchen(station)) return;

        var view = station.m_nview;
        if (view == null || view.GetZDO() == null) return;
        // Guards against registering the same handler twice on one view.
        if (view.m_functions.ContainsKey(Keys.RpcAddItem.GetStableHashCode())) return;

        view.Register<ZPackage>(Keys.RpcAddItem, (long sender, ZPackage package) =>
            NativeCooking.Run(Keys.RpcAddItem, () => Receive(station, sender, package)));
        NativeCooking.RememberRpc(view, Keys.RpcAddItem);
    }

    // Package order is prefab, cheated, then level.
    private static void Receive(CookingStation station, long sender, ZPackage package)
    {
        var prefab = package.ReadString();
        var cheated = package.ReadBool();
        var level = package.ReadSingle();
        ApplyAdd(station, sender, prefab, cheated, level, (slot, placed) =>
        {
            if (!placed) NativeCooking.Report(Keys.RpcAddItem + ": " + prefab + " was not placed.");
        });
    }

    /// <summary>
    /// Puts the prefab in the first free slot and records the level there, then calls done once
    /// with the slot and true. Not the owner, an item the station does not cook, or a full station
    /// give done(-1, false). Exceptions thrown by done reach the caller.
    /// </summary>
    public static void ApplyAdd(CookingStation station, long sender, string prefab, bool cheated, float level, Action<int, bool> done)
    {
        var view = station.m_nview;
        var slot = view != null && view.IsValid() && view.IsOwner() && !string.IsNullOrEmpty(prefab)
            && station.GetItemConversion(prefab) != null ? station.GetFreeSlot() : -1;
        if (slot < 0)
        {
            done(-1, false);
            return;
        }

        station.SetSlot(slot, prefab, 0f, CookingStation.Status.NotDone, cheated);
        StationSlots.SetLevel(view.GetZDO(), slot, level);
        done(slot, true);
    }

    [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.Awake))]
    private static class Register
    {
        [HarmonyPostfix]
        private static void Postfix(CookingStation __instance) => RegisterOn(__instance);
    }
}
