// Stand-in for the game's assembly: Fish, which drains its angler's stamina while hooked (plain, only what Larder patches).
using UnityEngine;

public class Fish : MonoBehaviour
{
    public float m_staminaUse = 1f;
    public float m_escapeStaminaUse = 2f;
    public bool m_escaping;
    public FishingFloat m_fishingFloat;

    // Drains more while it tries to escape.
    public void FixedUpdate()
    {
        if (m_fishingFloat != null && m_fishingFloat.GetOwner() is Player player)
            player.UseStamina((m_escaping ? m_escapeStaminaUse : m_staminaUse) * Time.deltaTime);
    }
}
