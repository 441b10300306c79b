using System.Runtime.CompilerServices;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Writes "Rest Delay" onto each resting player, keeping the player's own delay to put back.
/// </summary>
public static class RestDelay
{
  static readonly ConditionalWeakTable<Player, StrongBox<float>> kept = new();

  public static void Write(Player player)
  {
    if (!Customized.Any(Settings.RestDelay))
    {
      if (kept.TryGetValue(player, out var own))
        player.m_restDelay = own.Value;
      kept.Remove(player);
      return;
    }
    kept.GetValue(player, p => new StrongBox<float>(p.m_restDelay));
    player.m_restDelay = UnityEngine.Mathf.Max(0f, NativeFeastMaster.Value(Settings.RestDelay));
  }

  public static void Reset()
  {
    foreach (var pair in kept)
      pair.Key.m_restDelay = pair.Value.Value;
    kept.Clear();
  }
}

[HarmonyPatch(typeof(Player), nameof(Player.UpdateEnvStatusEffects))]
public static class RestDelayPatch
{
  /// <summary>
  /// A loaded OpenKeep keeps the native delay.
  /// </summary>
  public static bool Prepare() => !Plugin.RestDelaySteppedAside &&
                                  Customized.Any(Settings.RestDelay);

  public static void Removed() => RestDelay.Reset();

  [HarmonyPrefix]
  public static void Prefix(Player __instance) => RestDelay.Write(__instance);
}
