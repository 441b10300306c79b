using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// Cooking speed and extra burn time at a kitchen station, by the level stored with each slot.
/// While the owner's UpdateCooking runs, every slot it writes is moved along the CookClock from
/// where it stood before the update, and its done or burnt state is judged from that time.
/// </summary>
public static class StationPerks
{
    private sealed class Update
    {
        internal CookingStation Station;
        internal string[] Names;
        internal float[] Times;
    }

    private static Update updating;

    private static bool Open(CookingStation station)
    {
        var view = station.m_nview;
        if (updating != null || !Kitchen.IsKitchen(station) || view == null || !view.IsValid() || !view.IsOwner()) return false;

        var update = new Update { Station = station, Names = new string[station.m_slots.Length], Times = new float[station.m_slots.Length] };
        for (var i = 0; i < station.m_slots.Length; i++)
            station.GetSlot(i, out update.Names[i], out update.Times[i], out _, out _);
        updating = update;
        return true;
    }

    private static void Adjust(CookingStation station, int slot, ref string itemName, ref float cookedTime, ref CookingStation.Status status)
    {
        var before = updating.Names[slot];
        var elapsed = cookedTime - updating.Times[slot];
        // Emptied slots and slots that did not advance are left to the game.
        if (string.IsNullOrEmpty(before) || itemName == "" || elapsed <= 0f) return;

        var conversion = station.m_conversion.Find(c => c != null && c.m_to != null && (c.m_to.name == before || c.m_from != null && c.m_from.name == before));
        if (conversion == null) return;
        var level = StationSlots.Level(station.m_nview.GetZDO(), slot);
        var speed = Perks.CookingSpeed(level);
        var burn = Perks.ExtraBurnTime(level);
        if (CookClock.IsVanilla(speed, burn)) return;

        var cookTime = conversion.m_cookTime;
        cookedTime = CookClock.Advance(updating.Times[slot], elapsed, cookTime, speed, burn);
        // The same thresholds as the game: done past the cook time, burnt past twice that.
        if (station.m_canOvercookItems && station.m_overCookedItem != null && cookedTime > cookTime * 2f)
        {
            itemName = station.m_overCookedItem.name;
            status = CookingStation.Status.Burnt;
        }
        else if (cookedTime > cookTime)
        {
            itemName = conversion.m_to.name;
            status = CookingStation.Status.Done;
        }
        else
        {
            itemName = before;
            status = CookingStation.Status.NotDone;
        }
    }

    [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.UpdateCooking))]
    private static class Updating
    {
        [HarmonyPrefix]
        private static void Prefix(CookingStation __instance, out bool __state) => __state = Open(__instance);

        // A finalizer, so a throwing update never leaves a station marked as updating.
        [HarmonyFinalizer]
        private static void Finalizer(bool __state)
        {
            if (__state) updating = null;
        }
    }

    [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.SetSlot))]
    private static class Written
    {
        [HarmonyPrefix]
        private static void Prefix(CookingStation __instance, int slot, ref string itemName, ref float cookedTime, ref CookingStation.Status status)
        {
            if (updating == null || updating.Station != __instance || slot < 0 || slot >= updating.Names.Length) return;
            Adjust(__instance, slot, ref itemName, ref cookedTime, ref status);
        }
    }
}
