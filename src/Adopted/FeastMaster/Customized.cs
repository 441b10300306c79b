using System.Linq;
using BepInEx.Configuration;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// A setting counts as customized while its effective value differs from its default, so an entry
/// of an inactive module never does.
/// </summary>
public static class Customized
{
  public static bool Any(params ConfigEntryBase[] entries)
  {
    foreach (var entry in entries)
      if (entry is not null &&
          !Equals(NativeFeastMaster.ValueBoxed(entry), entry.DefaultValue))
        return true;
    return false;
  }

  /// <summary>
  /// The Duration Modifier counts too, because it changes every food's duration.
  /// </summary>
  public static bool AnyFoodValues()
  {
    return Any(Settings.DurationModifier) ||
           FeastMasterData.Foods.Any(food => Any(food.All)) ||
           FeastMasterData.Meads.Any(mead => Any(mead.All));
  }
}
