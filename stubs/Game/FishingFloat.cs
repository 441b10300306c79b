// Stand-in for the game's assembly: FishingFloat, a cast line that costs stamina to reel in (plain, only what Larder patches).
using UnityEngine;

public class FishingFloat : MonoBehaviour
{
    public float m_pullStaminaUse = 10f;
    public Character m_owner;
    public bool m_pulling;

    public Character GetOwner() => m_owner;

    public void FixedUpdate()
    {
        if (m_pulling && m_owner is Player player)
            player.UseStamina(m_pullStaminaUse * Time.deltaTime);
    }
}
