using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Binds the per-station cook times once the scene's prefabs are known.
/// </summary>
[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
public static class ScenePrefabs
{
  [HarmonyPostfix]
  public static void Postfix(ZNetScene __instance)
  {
    if (NativeFeastMaster.Bindings is null)
      return;
    foreach (var prefab in __instance.m_prefabs)
    {
      var station = prefab ? prefab.GetComponent<CookingStation>() : null;
      if (station)
        CookTimes.Bind(NativeFeastMaster.Bindings, prefab.name, station);
    }
  }
}
