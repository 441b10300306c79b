/*
 * Shows or hides whole food-slot frames on the HUD so the number of visible slots equals the
 * configured slot count, or the number of foods eaten if that is larger. Capture must run first to
 * collect each slot's frame transforms. The postfix after Hud.UpdateFood then switches them on or
 * off. Removed applies the postfix once more for the local player.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FoodHud;

[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateFood))]
public static class FoodSlotFrames
{
  public static bool Prepare() => Customized.Any(Settings.FoodSlots) || FoodSlotsHud.CurrentHudExtended;

  public static void Removed()
  {
    if (Player.m_localPlayer != null)
      Postfix(Player.m_localPlayer);
  }

  public static void Capture(Hud hud)
  {
    int slots = hud.m_foodBars.Length;
    frames = new Transform[slots][];
    for (int slot = 0; slot < slots; ++slot)
      frames[slot] = FramesOf(hud, slot, slot == 0 ? 1 : slot - 1);
  }

  private static Transform[] FramesOf(Hud hud, int slot, int other)
  {
    Component[] parts = { hud.m_foodBars[slot], hud.m_foodIcons[slot], hud.m_foodTime[slot] };
    Component[] partner = { hud.m_foodBars[other], hud.m_foodIcons[other], hud.m_foodTime[other] };
    List<Transform> frame = new List<Transform>();
    for (int index = 0; index < parts.Length; ++index)
    {
      Transform root = FoodSlotsHud.SlotRoot(parts[index].transform, partner[index].transform);
      // A root that is itself a bar, icon or timer is left out, so only the enclosing frames are
      // switched.
      if (!frame.Contains(root) && !IsPart(root, parts))
        frame.Add(root);
    }
    return frame.ToArray();
  }

  private static bool IsPart(Transform root, Component[] parts)
  {
    foreach (Component part in parts)
      if (part.transform == root)
        return true;
    return false;
  }

  [HarmonyPostfix]
  public static void Postfix(Player player)
  {
    int count = Mathf.Max(NativeFeastMaster.Value<int>(Settings.FoodSlots), player.GetFoods().Count);
    for (int slot = 0; slot < frames.Length; ++slot)
    {
      bool visible = slot < count;
      foreach (Transform frame in frames[slot])
        if (frame != null && frame.gameObject.activeSelf != visible)
          frame.gameObject.SetActive(visible);
    }
  }

  private static Transform[][] frames = new Transform[0][];
}
