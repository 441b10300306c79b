using System.Collections.Generic;
using BepInEx.Configuration;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Per-recipe cook times, one "Station: &lt;station&gt;" section per cooking-station prefab, keyed
/// by the prefab's name hash (the station ZDO's prefab).
/// </summary>
public static class CookTimes
{
  static readonly Dictionary<int, Dictionary<ItemDrop, ConfigEntry<float>>> stations = new();

  /// <summary>
  /// Each conversion's default is the prefab's own cook time, so an untouched entry changes
  /// nothing. A station already bound keeps its entries.
  /// </summary>
  public static void Bind(NativeBindings bindings, string prefabName, CookingStation station)
  {
    var hash = prefabName.GetStableHashCode();
    if (stations.ContainsKey(hash))
      return;
    var section = "Station: " + prefabName;
    var recipes = new Dictionary<ItemDrop, ConfigEntry<float>>();
    foreach (var conversion in station.m_conversion)
    {
      if (conversion?.m_from == null || recipes.ContainsKey(conversion.m_from))
        continue;
      var item = conversion.m_from.name;
      recipes[conversion.m_from] = bindings.Bind(section, item, conversion.m_cookTime,
        "Seconds to cook " + item + " on this station.",
        acceptableValues: new AcceptableValueRange<float>(0f, 86400f));
    }
    stations[hash] = recipes;
  }

  public static bool AnyChanged()
  {
    foreach (var recipes in stations.Values)
      foreach (var entry in recipes.Values)
        if (Customized.Any(entry))
          return true;
    return false;
  }

  /// <summary>
  /// An unknown station gives null: no custom times.
  /// </summary>
  public static bool TryGet(int prefabHash, out Dictionary<ItemDrop, ConfigEntry<float>> recipes)
    => stations.TryGetValue(prefabHash, out recipes);

  public static void Reset() => stations.Clear();
}
