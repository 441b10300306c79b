using System;

namespace ZalraRia.Larder.Exertion;

/// <summary>Causes that stop the game's stamina regeneration.</summary>
[Flags]
public enum StaminaBlock
{
    None = 0,
    Encumbered = 1,
    Swimming = 2,
    Attack = 4,
    Dodge = 8,
    WallRun = 16
}

public static class SafeStaminaRules
{
    /// <summary>
    /// True only when something blocks regeneration and every cause present is switched on:
    /// swimming by the swim switch, attacks, dodges and wall runs by the attacks switch, and
    /// encumbrance by the encumbered switch.
    /// </summary>
    public static bool AllowsBlockedRegeneration(StaminaBlock blocks, bool swim, bool attacks, bool encumbered)
    {
        if (blocks == StaminaBlock.None) return false;
        if ((blocks & StaminaBlock.Swimming) != 0 && !swim) return false;
        if ((blocks & (StaminaBlock.Attack | StaminaBlock.Dodge | StaminaBlock.WallRun)) != 0 && !attacks) return false;
        if ((blocks & StaminaBlock.Encumbered) != 0 && !encumbered) return false;
        return true;
    }
}
