/*
 * Hides the HUD's health, stamina and eitr numbers with postfixes on the Hud update methods, each
 * of which sets its text object active or inactive from a setting. Each patch's Prepare reads its
 * setting once, so a patch whose setting is off at patch time is never applied. Its Postfix
 * rereads the setting on every update. HudNumbers does the toggling, and its ShowAgain restores a
 * number through the current Hud instance when a patch is removed.
 */
using HarmonyLib;
using System;
using TMPro;
using UnityEngine;
using Settings=ZalraRia.Larder.Runtime.Adopted.FeastMaster.Settings;

namespace ZalraRia.Larder.Runtime.Adopted.FoodHud
{
    [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateHealth))]
    public static class HideHealthNumberPatch
    {
        /// <summary>
        /// The patch is skipped when the setting is off at patch time.
        /// </summary>
        public static bool Prepare()
        {
            return FeastMaster.NativeFeastMaster.Value<bool>(Settings.HideHealthNumber);
        }
        /// <summary>
        /// Makes the number visible again; nothing else here turns it back on.
        /// </summary>
        public static void Removed()
        {
            HudNumbers.ShowAgain(x => x.m_healthText);
        }
        [HarmonyPostfix]
        public static void Postfix(Hud __instance)
        {
            // Reads the setting on each call, so turning it off at runtime shows the number again.
            HudNumbers.Show(__instance.m_healthText, !FeastMaster.NativeFeastMaster.Value<bool>(Settings.HideHealthNumber));
        }
    }
    
    /// <summary>
    /// Mirrors the health patch, keyed to the stamina text and its own setting.
    /// </summary>
    [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateStamina))]
    public static class HideStaminaNumberPatch
    {
        public static bool Prepare()
        {
            return FeastMaster.NativeFeastMaster.Value<bool>(Settings.HideStaminaNumber);
        }
        public static void Removed()
        {
            HudNumbers.ShowAgain(x => x.m_staminaText);
        }
        [HarmonyPostfix]
        public static void Postfix(Hud __instance)
        {
            // The setting is negated, so a true setting hides the number and a false one shows it.
            HudNumbers.Show(__instance.m_staminaText, !FeastMaster.NativeFeastMaster.Value<bool>(Settings.HideStaminaNumber));
        }
    }
    
    /// <summary>
    /// Same pattern again for the eitr text and setting.
    /// </summary>
    [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateEitr))]
    public static class HideEitrNumberPatch
    {
        public static bool Prepare()
        {
            return FeastMaster.NativeFeastMaster.Value<bool>(Settings.HideEitrNumber);
        }
        public static void Removed()
        {
            HudNumbers.ShowAgain(x => x.m_eitrText);
        }
        [HarmonyPostfix]
        public static void Postfix(Hud __instance)
        {
            HudNumbers.Show(__instance.m_eitrText, !FeastMaster.NativeFeastMaster.Value<bool>(Settings.HideEitrNumber));
        }
    }
    
    /// <summary>
    /// Toggles the GameObject only when its state differs, so the postfix does not call SetActive on
    /// every update.
    /// </summary>
    public static class HudNumbers
    {
        public static void Show(TMP_Text text, bool show)
        {
            // A null text is ignored, so the postfixes and ShowAgain need not check it themselves.
            if (text == null)
            {
                return;
            }
            var gameObject = text.gameObject;
            // activeSelf reads only this object's own flag, so a number under an inactive parent
            // is still compared by its own state.
            if (gameObject.activeSelf!=show)
            {
                gameObject.SetActive(show);
            }
        }

        public static void ShowAgain(Func<Hud, TMP_Text> text)
        {
            // With no Hud instance there is nothing to restore, and the call does nothing.
            if (Hud.instance != null)
            {
                Show(text(Hud.instance), true);
            }
        }
    }
}
