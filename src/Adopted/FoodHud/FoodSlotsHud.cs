using System.Collections.Generic;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Larder.Runtime.Adopted.FoodHud;

/// <summary>
/// Gives the HUD as many food slots as configured, each cloned from the last one and placed one
/// slot spacing further. Checked before each food update, so a new HUD or a larger count is
/// extended at once; added slots stay, and FoodSlotFrames hides those not in use.
/// </summary>
[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateFood))]
public static class FoodSlotsHud
{
  static Hud extended;
  static Hud captured;

  public static bool CurrentHudExtended => extended != null && extended == Hud.instance;

  public static bool Prepare() => Customized.Any(Settings.FoodSlots) || CurrentHudExtended;

  [HarmonyPrefix]
  public static void Prefix(Hud __instance)
  {
    int slots = NativeFeastMaster.Value<int>(Settings.FoodSlots);
    // Two slots are needed to measure the spacing.
    if (__instance.m_foodBars.Length < slots && __instance.m_foodBars.Length >= 2)
    {
      Extend(__instance, slots);
      extended = __instance;
      captured = null;
    }
    if (captured != __instance)
    {
      FoodSlotFrames.Capture(__instance);
      captured = __instance;
    }
  }

  /// <summary>
  /// The top ancestor of part that partner, the same part of the neighbouring slot, does not
  /// share; part itself when its parent already holds the partner.
  /// </summary>
  public static Transform SlotRoot(Transform part, Transform partner)
  {
    Transform root = part;
    while (root.parent != null && !Holds(root.parent, partner))
      root = root.parent;
    return root;
  }

  private static bool Holds(Transform node, Transform other)
  {
    for (Transform at = other; at != null; at = at.parent)
      if (at == node)
        return true;
    return false;
  }

  private static void Extend(Hud hud, int slots)
  {
    List<Image> bars = new List<Image>(hud.m_foodBars);
    List<Image> icons = new List<Image>(hud.m_foodIcons);
    List<TMP_Text> times = new List<TMP_Text>(hud.m_foodTime);
    int last = bars.Count - 1;
    for (int step = 1; step <= slots - 1 - last; ++step)
    {
      Dictionary<Transform, Transform> copies = new Dictionary<Transform, Transform>();
      bars.Add(Copy(bars[last], bars[last - 1], step, copies));
      icons.Add(Copy(icons[last], icons[last - 1], step, copies));
      times.Add(Copy(times[last], times[last - 1], step, copies));
    }
    hud.m_foodBars = bars.ToArray();
    hud.m_foodIcons = icons.ToArray();
    hud.m_foodTime = times.ToArray();
  }

  /// <summary>
  /// A root shared by several parts of the slot is cloned once; each part is found in the clone by
  /// its child path.
  /// </summary>
  private static T Copy<T>(T part, T before, int step, Dictionary<Transform, Transform> copies) where T : Component
  {
    Transform root = SlotRoot(part.transform, before.transform);
    if (!copies.TryGetValue(root, out Transform copy))
    {
      Transform previous = SlotRoot(before.transform, part.transform);
      copy = Object.Instantiate(root.gameObject, root.parent, true).transform;
      copy.position = root.position + (root.position - previous.position) * step;
      copies[root] = copy;
    }
    Stack<int> path = new Stack<int>();
    for (Transform node = part.transform; node != root; node = node.parent)
      path.Push(IndexOf(node));
    Transform found = copy;
    while (path.Count > 0)
      found = found.GetChild(path.Pop());
    return found.GetComponent<T>();
  }

  private static int IndexOf(Transform node)
  {
    for (int index = 0; index < node.parent.childCount; ++index)
      if (node.parent.GetChild(index) == node)
        return index;
    return -1;
  }
}
