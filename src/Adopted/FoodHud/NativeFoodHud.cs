/*
 * Registers the food HUD patch types with NativeFeastMaster and measures the food HUD on screen.
 * Geometry finds each slot's root transforms from its icon, bar and timer. It counts the slots
 * that have an active root and takes the lowest screen y of any active rect under those roots.
 * CapabilityGeometry returns the same result as a tuple.
 */
using System.Collections.Generic;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using ZalraRia.Cyribex.Crucible;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Larder.Runtime.Adopted.FoodHud;

public readonly struct FoodHudGeometry
{
  public FoodHudGeometry(int visibleCount, float bottomEdge)
  {
    VisibleCount = visibleCount;
    BottomEdge = bottomEdge;
  }

  public int VisibleCount { get; }
  public float BottomEdge { get; }
}

public static class NativeFoodHud
{
  public static void Register()
  {
    NativeFeastMaster.AddPatchTypes(new[] { typeof(FoodSlotsHud), typeof(FoodSlotFrames), typeof(FoodTimersPatch) }, "Eating");
    NativeFeastMaster.AddPatchTypes(new[] { typeof(HideHealthNumberPatch), typeof(HideStaminaNumberPatch), typeof(HideEitrNumberPatch) }, "Eating");
    NativeFeastMaster.AddPatchTypes(new[] { typeof(VigorTooltipPatch) }, "Recovery");
  }

  public static FoodHudGeometry Geometry()
  {
    Hud hud = Hud.instance;
    Player player = Player.m_localPlayer;
    // With no UI, no HUD or no local player, the result is zero slots and a bottom edge of 0.
    if (!CyribexHeadless.AllowsUi || hud == null || player == null || hud.m_foodIcons == null)
      return new FoodHudGeometry(0, 0.0f);
    int visible = 0;
    float bottom = float.PositiveInfinity;
    Vector3[] corners = new Vector3[4];
    for (int slot = 0; slot < hud.m_foodIcons.Length; ++slot)
    {
      // A set is used so that a root shared by the icon, bar and timer is counted and measured
      // only once per slot.
      HashSet<Transform> roots = new HashSet<Transform>();
      int other = slot == 0 ? 1 : slot - 1;
      AddRoot<Image>(hud.m_foodIcons, slot, other, roots);
      AddRoot<Image>(hud.m_foodBars, slot, other, roots);
      AddRoot<TMP_Text>(hud.m_foodTime, slot, other, roots);
      bool slotVisible = false;
      foreach (Transform root in roots)
      {
        if (root == null || !root.gameObject.activeInHierarchy)
          continue;
        slotVisible = true;
        foreach (RectTransform rect in root.GetComponentsInChildren<RectTransform>(false))
          Measure(rect, corners, ref bottom);
      }
      if (slotVisible)
        ++visible;
    }
    // An infinite bottom means nothing active was measured, so 0 is reported instead.
    return new FoodHudGeometry(visible, float.IsInfinity(bottom) ? 0.0f : bottom);
  }

  public static System.Tuple<int, float> CapabilityGeometry()
  {
    FoodHudGeometry g = Geometry();
    return System.Tuple.Create(g.VisibleCount, g.BottomEdge);
  }

  private static void AddRoot<T>(T[] parts, int slot, int other, HashSet<Transform> roots) where T : Component
  {
    if (parts == null || slot >= parts.Length || parts[slot] == null)
      return;
    Transform part = parts[slot].transform;
    // When the neighbour part is missing, the part itself is used as the root.
    roots.Add(other < parts.Length && parts[other] != null
      ? FoodSlotsHud.SlotRoot(part, parts[other].transform)
      : part);
  }

  private static void Measure(RectTransform rect, Vector3[] corners, ref float bottom)
  {
    if (rect == null)
      return;
    Canvas canvas = rect.GetComponentInParent<Canvas>();
    // Screen-space overlay canvases are converted with a null camera, and other canvases use their
    // world camera.
    Camera camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
      ? null
      : canvas.worldCamera;
    rect.GetWorldCorners(corners);
    foreach (Vector3 corner in corners)
      bottom = Mathf.Min(bottom, RectTransformUtility.WorldToScreenPoint(camera, corner).y);
  }
}
