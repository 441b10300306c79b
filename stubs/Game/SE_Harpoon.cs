// Stand-in for the game's assembly: SE_Harpoon, the harpooned status whose pull drains the harpooner's stamina (plain, only what Larder patches).
public class SE_Harpoon : StatusEffect
{
    public float m_staminaDrain = 10f;
    public Character m_attacker;

    public void UpdateStatusEffect(float dt)
    {
        m_time += dt;
        if (m_attacker is Player player)
            player.UseStamina(m_staminaDrain * dt);
    }
}
