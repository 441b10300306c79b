using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;

namespace ZalraRia.Larder.Runtime.Adopted.FoodHud {
#pragma warning disable UNT0005,UNT0010
/// <summary>
/// Toggles the GameObject only when its state differs, so the postfix does not call SetActive on
/// every update.
/// </summary>
public static class HudNumbers {
    public static void Show(TMP_Text text, bool show) {
        if (text == null) return;
        var gameObject = text.gameObject;
        if (gameObject.activeSelf != show) gameObject.SetActive(show);
    }
    public static void ShowAgain(Func<Hud, TMP_Text> text) {
        if (Hud.instance != null) Show(text(Hud.instance), true);
    }
}

[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateHealth))]
public static class HideHealthNumberPatch {
    /// <summary>
    /// The patch is skipped when the setting is off at patch time.
    /// </summary>
    public static bool Prepare() => NativeFeastMaster.Value(Settings.HideHealthNumber);
    /// <summary>
    /// Makes the number visible again; nothing else here turns it back on.
    /// </summary>
    public static void Removed() => HudNumbers.ShowAgain(hud => hud.m_healthText);
    [HarmonyPostfix]
    public static void Postfix(Hud __instance) {
        // Reads the setting on each call, so turning it off at runtime shows the number again.
        HudNumbers.Show(__instance.m_healthText, !NativeFeastMaster.Value(Settings.HideHealthNumber));
    }
}

[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateStamina))]
public static class HideStaminaNumberPatch {
    public static bool Prepare() => NativeFeastMaster.Value(Settings.HideStaminaNumber);
    public static void Removed() => HudNumbers.ShowAgain(hud => hud.m_staminaText);
    [HarmonyPostfix]
    public static void Postfix(Hud __instance) {
        HudNumbers.Show(__instance.m_staminaText, !NativeFeastMaster.Value(Settings.HideStaminaNumber));
    }
}
#pragma warning restore UNT0005,UNT0010
}
