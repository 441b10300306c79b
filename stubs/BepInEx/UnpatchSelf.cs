// Stand-in for HarmonyX's Harmony.UnpatchSelf, which Lib.Harmony lacks.
public static class HarmonyUnpatchSelf
{
    public static void UnpatchSelf(this HarmonyLib.Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
