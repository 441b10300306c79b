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
    if (gui == null) { return default; }

    // Saves the game's values first so Restore can put them back; returning default leaves Applied
    // false.
    State state = new() { Applied = true, Chance = gui.m_craftBonusChance, Amount = gui.m_craftBonusAmount };
    // The setting is a percentage: 25 becomes 0.25, and anything above 100 clamps to 1.
    gui.m_craftBonusChance = Mathf.Clamp01(KitchenSettings.ExtraFoodChance.Value / 100f);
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
