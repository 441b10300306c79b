using System;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

// larder_* keys are current; reads fall back to the legacy grindstone_* key.
public static class Keys
{
  public const string SlotLevel = "larder_level";
  public const string BaseLevel = "larder_base_level";
  public const string RpcAddItem = "larder_AddItem";
  public const string RpcAddBase = "larder_AddBase";
  /// <summary>
  /// This uses a dot, so Legacy returns it unchanged; its old name is LegacyMadeDishes instead.
  /// </summary>
  public const string MadeDishes = "larder.made";
  public const string LegacyMadeDishes = "grindstone_made";

  // Resolves a larder_* key to its grindstone_* twin for the old-key fallback read.
  public static string Legacy(string key) =>
      key.StartsWith("larder_", StringComparison.Ordinal) ? "grindstone_" + key["larder_".Length..] : key;

  /// <summary>
  /// The current key wins, then the legacy one (larder_level, then grindstone_level), then
  /// fallback. A null zdo gives fallback.
  /// </summary>
  public static int ReadInt(ZDO zdo, string key, int fallback = 0) =>
      zdo is null ? fallback
          : zdo.GetInt(key.GetStableHashCode(), zdo.GetInt(Legacy(key).GetStableHashCode(), fallback));

  public static float ReadFloat(ZDO zdo, string key, float fallback = 0f) =>
      zdo is null ? fallback
          : zdo.GetFloat(key.GetStableHashCode(), zdo.GetFloat(Legacy(key).GetStableHashCode(), fallback));

  public static long ReadLong(ZDO zdo, string key, long fallback = 0L) =>
      zdo is null ? fallback
          : zdo.GetLong(key.GetStableHashCode(), zdo.GetLong(Legacy(key).GetStableHashCode(), fallback));
}
