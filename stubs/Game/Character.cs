// Stand-in for the game's assembly: Character (plain, only what Larder calls).
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Boss
    }

    public static List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_tamed;
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public float m_jumpStaminaUsage = 10f;
    public bool m_onGround = true;
    public bool m_swimming;
    public ZNetView m_nview;
    public SEMan m_seman;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this, m_nview);
        s_characters.Add(this);
    }

    public virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters()
    {
        s_characters.RemoveAll(character => character == null);
        return s_characters;
    }

    public string GetHoverName() => Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;
    public bool IsDead() => m_health <= 0f;
    public float GetHealth() => m_health;
    public virtual float GetMaxHealth() => m_maxHealth;
    public bool IsOnGround() => m_onGround;
    public bool IsSwimming() => m_swimming;

    public void Heal(float hp, bool showText = true)
    {
        if (hp > 0f && !IsDead())
            m_health = Mathf.Min(GetMaxHealth(), m_health + hp);
    }

    public void Damage(HitData hit)
    {
        if (!IsDead())
            m_health = Mathf.Max(0f, m_health - hit.m_damage.m_damage);
    }

    /// <summary>
    /// This stub only clears the ground flag and gives no upward push, unlike the game's jump.
    /// </summary>
    public void Jump(bool force = false)
    {
        if (!force && !IsOnGround())
            return;
        float cost = m_jumpStaminaUsage * Game.m_moveStaminaRate;
        if (this is Player player)
        {
            if (!player.HaveStamina(cost))
                return;
            player.UseStamina(cost);
        }
        m_onGround = false;
    }
}
