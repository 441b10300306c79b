/*
 * Swaps the inventory GUI's craft bonus chance and amount for the cook-level perk values, handing
 * back the previous values in a State so Restore can put them back afterwards.
 */
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class ExtraFood
{
  public struct State
  {
    public bool Applied;
    public float Chance;
    public int Amount;
  }

  public static State Apply()
  {
    InventoryGui gui = InventoryGui.instance;
    // Without a GUI, the default State has Applied false, so the matching Restore changes nothing.
    if (gui == null) { return default; }

    State state = new() { Applied = true, Chance = gui.m_craftBonusChance, Amount = gui.m_craftBonusAmount };
    // The same level-scaled chance the kitchen hover shows; anything above 1 clamps to 1.
    gui.m_craftBonusChance = Mathf.Clamp01(Perks.ExtraFoodChance(CookLevel.Local()));
    gui.m_craftBonusAmount = Perks.ExtraFoodAmount;
    return state;
  }

  public static void Restore(State state)
  {
    InventoryGui gui = InventoryGui.instance;
    if (!state.Applied || gui == null) { return; }

    gui.m_craftBonusChance = state.Chance;
    gui.m_craftBonusAmount = state.Amount;
  }
}
