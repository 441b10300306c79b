/*
 * Keeps a fermenter's base level in its ZDO and uses that level to scale fermentation time. A
 * level sent with the custom add RPC is held in receiving during the vanilla RPC_AddItem call. The
 * RPC_AddItem patch writes it only when the barrel was empty and the added item became the
 * content. Dropping or tapping that leaves the barrel empty clears the level, and while
 * NativeCooking is active, FermenterSpeed multiplies the fermentation time by a perk factor of the
 * stored level.
 */
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

// Grade at the barrel itself: a loaded base level.
// The first ingredient is enough; later additions cannot upgrade or dilute it.
internal static class FermenterAddReceive
{
    /// <summary>
    /// Set only for the one RPC_AddItem call made by AddBase; while it is null, the postfix writes
    /// a level of 0.
    /// </summary>
    private static float? receiving;

    internal static void RegisterOn(Fermenter barrel)
    {
        if (!NativeCooking.Active || barrel == null) return;

        var view = barrel.m_nview;
        if (view == null || view.GetZDO() == null) return;
        // Awake can run again on the same view, and checking the hash stops the RPC name from
        // being registered twice.
        if (view.m_functions.ContainsKey(StringExtensionMethods.GetStableHashCode(Keys.RpcAddBase))) return;

        view.Register<ZPackage>(Keys.RpcAddBase, (long sender, ZPackage package) =>
            Receive(barrel, sender, package));
        NativeCooking.RememberRpc(view, Keys.RpcAddBase);
    }

    private static void Receive(Fermenter fermenter, long sender, ZPackage package)
    {
        NativeCooking.Run(Keys.RpcAddBase, () => AddBase(fermenter, sender, package));
    }

    private static void AddBase(Fermenter fermenter, long sender, ZPackage package)
    {
        if (fermenter == null || fermenter.m_nview == null || !fermenter.m_nview.IsValid() ||
            !fermenter.m_nview.IsOwner()) return;
        // The slot and the flag come first in the package; the level float after them is read only
        // while NativeCooking is active.
        var slot = package.ReadInt();
        var single = package.ReadBool();
        if (!NativeCooking.Active)
        {
            fermenter.RPC_AddItem(sender, slot, single);
            return;
        }
        // The level is set before the vanilla call so the WriteBase postfix can read it inside
        // that call, and the finally block resets it so a throw cannot carry the level into a
        // later add.
        receiving = package.ReadSingle();
        try
        {
            fermenter.RPC_AddItem(sender, slot, single);
        }
        finally
        {
            receiving = null;
        }
    }

    [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Awake))]
    private static class Register
    {
        [HarmonyPostfix]
        private static void Postfix(Fermenter __instance) => RegisterOn(__instance);
    }

    [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.RPC_AddItem))]
    private static class WriteBase
    {
        // Only the first carried grade stores a level.
        [HarmonyPrefix]
        private static void Prefix(Fermenter __instance, out bool __state)
        {
            // Decided before the add: a level is recorded only for the owner of an empty barrel,
            // so adds to a filled barrel keep the existing level.
            __state = __instance.m_nview != null && __instance.m_nview.IsOwner() && __instance.GetContent() == 0;
        }

        // Account only the ingredient that just became the contents.
        [HarmonyPostfix]
        private static void Postfix(Fermenter __instance, int nameHash, bool __state)
        {
            // A zero hash, or content that differs from it, means this add did not become the
            // content, so nothing is written.
            if (!__state || nameHash == 0 || __instance.GetContent() != nameHash) return;

            FermenterBase.Write(__instance.m_nview.GetZDO(), receiving ?? 0f);
        }
    }
}

internal static class FermenterBase
{
    private static readonly int LevelHash = StringExtensionMethods.GetStableHashCode(Keys.BaseLevel);

    public static float GetLevel(ZDO zdo)
    {
        // A missing stored value reads as 0, and stored NaN, infinite or negative values also come
        // back as 0.
        return zdo is null ? 0f : Sanitize(Keys.ReadFloat(zdo, Keys.BaseLevel, 0f));
    }

    public static void Write(ZDO zdo, float level)
    {
        if (zdo is null) return;

        level = Sanitize(level);
        // The Set is skipped when the stored value already equals the sanitized level, which
        // avoids an unneeded ZDO change.
        if (Keys.ReadFloat(zdo, Keys.BaseLevel, 0f) != level)
            zdo.Set(LevelHash, level);
    }

    public static void Clear(ZDO zdo) => Write(zdo, 0f);
    /// <summary>
    /// NaN and infinities become 0, and negatives clamp to 0, so -2 gives 0 while 1.5 stays 1.5.
    /// </summary>
    public static float Sanitize(float level) => float.IsNaN(level) || float.IsInfinity(level) ? 0f : Mathf.Max(0f, level);
}

[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.DropAllItems))]
internal static class FermenterDrop
{
    [HarmonyPostfix]
    private static void Postfix(Fermenter __instance)
    {
        // The level is cleared only if the barrel is empty after the drop.
        if (__instance.GetContent() == 0) FermenterBase.Clear(__instance.m_nview.GetZDO());
    }
}

[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetFermentationTime))]
internal static class FermenterSpeed
{
    [HarmonyPostfix]
    private static void Postfix(Fermenter __instance, ref double __result)
    {
        // A zero or negative time is left unscaled.
        if (!NativeCooking.Active || __result <= 0d) return;
        __result *= Multiplier(__instance);
    }

    internal static float Multiplier(Fermenter barrel)
    {
        if (!NativeCooking.Active) return 1f;
        return Perks.FermentingSpeed(FermenterBase.GetLevel(barrel.m_nview.GetZDO()));
    }
}

[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.RPC_Tap))]
internal static class FermenterTap
{
    [HarmonyPrefix]
    private static void Prefix(Fermenter __instance, out int __state) => __state = __instance.GetContent();

    [HarmonyPostfix]
    private static void Postfix(Fermenter __instance, int __state)
    {
        if (__state != 0 && __instance.GetContent() == 0) FermenterBase.Clear(__instance.m_nview.GetZDO());
    }
}
