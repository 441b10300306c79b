// Stand-in for the game's assembly: Attack, a weapon or tool swing that costs stamina (plain, only what Larder patches).
public class Attack
{
    public Humanoid m_character;
    public float m_attackStamina = 20f;

    public Attack Clone() => (Attack)MemberwiseClone();

    public float GetAttackStamina() => m_attackStamina;

    // A swing needs and spends its stamina.
    public bool Start(Humanoid character)
    {
        m_character = character;
        float cost = GetAttackStamina();
        if (character is Player player)
        {
            if (cost > 0f && !player.HaveStamina(cost))
                return false;
            player.UseStamina(cost);
        }
        return true;
    }
}
