namespace ZalraRia.Larder.Eating;

/// <summary>Why a food top-up pass was requested.</summary>
public enum FoodTopUpReason
{
    Spawned,
    Retrieved,
    Auto
}

public static class FoodTopUpRules
{
    /// <summary>
    /// Spawn and retrieval requests need the spawn-and-retrieval setting; automatic ones need the
    /// eat-from-slots setting.
    /// </summary>
    public static bool Allowed(FoodTopUpReason reason, bool onSpawnAndRetrieval, bool autoFromSlots) => reason switch
    {
        FoodTopUpReason.Spawned or FoodTopUpReason.Retrieved => onSpawnAndRetrieval,
        FoodTopUpReason.Auto => autoFromSlots,
        _ => false
    };
}
