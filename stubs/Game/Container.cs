// Stand-in for the game's assembly: Container and TombStone (plain, only what Larder calls or patches).
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public ZNetView m_nview;
    public Inventory m_inventory;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;

    // Moves every item that fits into the local player's inventory.
    public void RPC_TakeAllResponse(long uid, bool granted)
    {
        Player player = Player.m_localPlayer;
        if (!granted || player == null)
            return;
        if (m_nview != null && m_nview.IsValid())
            m_nview.ClaimOwnership();
        foreach (ItemDrop.ItemData item in m_inventory.m_inventory.ToArray())
            if (player.GetInventory().AddItem(item.Clone()))
                m_inventory.RemoveItem(item, item.m_stack);
    }
}

public class TombStone : MonoBehaviour
{
    public ZNetView m_nview;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void Setup(string ownerName, long ownerUID)
    {
        m_nview.GetZDO().Set(ZDOVars.s_owner, ownerUID);
        m_nview.GetZDO().Set(ZDOVars.s_ownerName, ownerName);
    }
}
