// Stand-in for the game's assembly: SEMan and StatusEffect (plain, only what Larder calls).
using System.Collections.Generic;

public class StatusEffect
{
    public string m_name = "";
    public float m_ttl;
    public float m_time;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;

    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
}

public class SEMan
{
    public Character m_character;
    public ZNetView m_nview;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    /// <summary>
    /// The itemLevel and skillLevel arguments are ignored in this stub; the game uses them to set
    /// the effect's level.
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        if (statusEffect == null)
            return null;
        StatusEffect active = m_statusEffects.Find(se => se.m_name == statusEffect.m_name);
        if (active != null)
        {
            if (resetTime)
                active.m_time = 0f;
            return active;
        }
        active = statusEffect.Clone();
        active.m_time = 0f;
        m_statusEffects.Add(active);
        return active;
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
            regenMultiplier *= se.m_healthRegenMultiplier;
    }

    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
            staminaMultiplier *= se.m_staminaRegenMultiplier;
    }

    public void ModifyEitrRegen(ref float eitrMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
            eitrMultiplier *= se.m_eitrRegenMultiplier;
    }
}
