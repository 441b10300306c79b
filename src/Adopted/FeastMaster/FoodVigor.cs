namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// A food's vigor is its own Vigor entry plus its stamina times Vigor Per Stamina Point; one vigor
/// is one percent more regeneration while the food is active. Eitr vigor works the same on eitr.
/// </summary>
public static class FoodVigor
{
  public static float Stamina(ItemDrop.ItemData.SharedData shared)
  {
    return Own(shared, false) +
           shared.m_foodStamina * NativeFeastMaster.Value(Settings.VigorPerStaminaPoint);
  }

  public static float Eitr(ItemDrop.ItemData.SharedData shared)
  {
    return Own(shared, true) +
           shared.m_foodEitr * NativeFeastMaster.Value(Settings.EitrVigorPerEitrPoint);
  }

  /// <summary>
  /// Example: two foods with 20 and 30 vigor give 1.5.
  /// </summary>
  public static float StaminaMultiplier(Player player)
  {
    var vigor = 0f;
    foreach (var food in player.m_foods)
      vigor += Stamina(food.m_item.m_shared);
    return 1 + vigor / 100;
  }

  public static float EitrMultiplier(Player player)
  {
    var vigor = 0f;
    foreach (var food in player.m_foods)
      vigor += Eitr(food.m_item.m_shared);
    return 1 + vigor / 100;
  }

  public static bool Any()
  {
    if (Customized.Any(Settings.VigorPerStaminaPoint, Settings.EitrVigorPerEitrPoint))
      return true;
    foreach (var food in FeastMasterData.Foods)
      if (Customized.Any(food.Vigor, food.EitrVigor))
        return true;
    return false;
  }

  static float Own(ItemDrop.ItemData.SharedData shared, bool eitr)
  {
    return FeastMasterData.TryGetFood(shared, out var entries)
      ? NativeFeastMaster.Value(eitr ? entries.EitrVigor : entries.Vigor)
      : 0f;
  }
}
