// Stand-in for the game's assembly: SE_Stats, a status effect with over-time restores (plain, only what Larder calls).
public class SE_Stats : StatusEffect
{
    public float m_healthOverTime;
    public float m_staminaOverTime;
    public float m_eitrOverTime;
}
