// Stand-in for the game's assembly: Humanoid (plain, only what Larder calls).
using UnityEngine;

public class Humanoid : Character
{
    public Inventory m_inventory;
    public bool m_inAttack;
    public bool m_blocking;
    public float m_blockStaminaDrain = 10f;
    public ItemDrop.ItemData m_rightItem;
    public Attack m_currentAttack;

    public override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() => m_inventory;
    public bool InAttack() => m_inAttack;
    public bool IsBlocking() => m_blocking;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    // Swings the right-hand item; the swing spends its stamina.
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (m_rightItem == null)
            return false;
        m_currentAttack = m_rightItem.m_shared.m_attack.Clone();
        m_inAttack = m_currentAttack.Start(this);
        return m_inAttack;
    }

    // A player's block spends the block stamina and stops the hit; without stamina the hit lands.
    public bool BlockAttack(HitData hit, Character attacker)
    {
        if (!IsBlocking())
            return false;
        if (this is Player player)
        {
            if (!player.HaveStamina(m_blockStaminaDrain))
                return false;
            player.UseStamina(m_blockStaminaDrain);
        }
        hit.m_damage.m_damage = 0f;
        return true;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance != null)
            MessageHud.instance.ShowMessage(type, amount > 0 ? msg + " x" + amount : msg);
    }
}
