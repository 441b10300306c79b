namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Which UpdateStats rules differ from the game's; each is read afresh, so a setting change applies
/// at the next call.
/// </summary>
public static class ChangedRules
{
  public static bool RegenBasics => RegenBasicsRule.Rules();

  public static bool EncumberedCost => EncumberedCostRule.Rules();

  public static bool RestrictedRegen => RestrictedStaminaRegen.Rules();
}
