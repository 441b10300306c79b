using HarmonyLib;

/*
 * Wrap the cooking station interact: the kitchen boosts are applied
 * while the withdrawn dish is read and restored once it returns.
 */
namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class StationTakeOff
{
    [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.OnInteract))]
    static class Interact
    {
        [HarmonyPrefix]
        static void Prefix(CookingStation __instance, out ExtraFood.State __state)
        {
            // Non-kitchen stations pass the default state.
            __state = Kitchen.IsKitchen(__instance) ? ExtraFood.Apply() : default;
        }

        /// <summary>
        /// A finalizer runs even if OnInteract throws, so Restore always gets this state.
        /// </summary>
        [HarmonyFinalizer]
        static void Finalizer(ExtraFood.State __state) => ExtraFood.Restore(__state);
    }
}
