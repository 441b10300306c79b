// Stand-in for the game's assembly: SE_Rested, whose time grows with comfort (plain, only what Larder patches).
using UnityEngine;

public class SE_Rested : StatusEffect
{
    public float m_baseTTL = 300f;
    public float m_TTLPerComfortLevel = 60f;

    // Comfort 1 gives the base time; each level above adds the per-level time.
    public void UpdateTTL(int comfort)
    {
        m_ttl = m_baseTTL + Mathf.Max(0, comfort - 1) * m_TTLPerComfortLevel;
        m_time = 0f;
    }
}
