// Stand-in for the game's assembly: InventoryGui, moving items and crafting (plain, only what Larder calls or patches).
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Recipe m_craftRecipe;
    public bool m_multiCrafting;
    public int m_multiCraftAmount = 1;
    public float m_craftBonusChance;
    public int m_craftBonusAmount = 1;
    public Container m_currentContainer;
    public Inventory m_dragInventory;
    public ItemDrop.ItemData m_dragItem;
    public GameObject m_dragGo;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    // While dragging, drops the dragged item on a free cell of this grid. Otherwise a Move click sends
    // the item between the open container and the player, and a plain click starts a drag.
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (player == null || grid == null)
            return;
        Inventory target = grid.GetInventory();
        if (m_dragGo)
        {
            if (m_dragItem != null && m_dragInventory != null && m_dragInventory.ContainsItem(m_dragItem) && target.GetItemAt(pos.x, pos.y) == null)
            {
                m_dragInventory.m_inventory.Remove(m_dragItem);
                m_dragItem.m_gridPos = pos;
                target.m_inventory.Add(m_dragItem);
                m_dragInventory.Changed(true, true);
                target.Changed(true, true);
            }
            Destroy(m_dragGo);
            m_dragGo = null;
            m_dragItem = null;
            m_dragInventory = null;
            return;
        }
        if (item == null)
            return;
        if (mod == InventoryGrid.Modifier.Move && m_currentContainer)
        {
            Inventory to = target == player.GetInventory() ? m_currentContainer.GetInventory() : player.GetInventory();
            if (to.AddItem(item.Clone()))
                target.RemoveItem(item, item.m_stack);
            return;
        }
        m_dragGo = new GameObject("drag");
        m_dragItem = item;
        m_dragInventory = target;
    }

    // Spends the ingredients and gives the recipe's item, with a chance of the crafting bonus on top.
    public void DoCrafting(Player player)
    {
        Recipe recipe = m_craftRecipe;
        if (player == null || recipe == null || recipe.m_item == null)
            return;
        int count = m_multiCrafting ? Mathf.Max(1, m_multiCraftAmount) : 1;
        if (!player.HaveRequirementItems(recipe, false, 1, count))
            return;
        Inventory inventory = player.GetInventory();
        foreach (Piece.Requirement requirement in recipe.m_resources)
            if (requirement.m_resItem != null)
                inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount * count, -1, true);
        int amount = recipe.m_amount * count;
        if (System.Random.Shared.NextDouble() < m_craftBonusChance)
            amount += m_craftBonusAmount;
        if (inventory.AddItem(recipe.m_item.gameObject, amount) != null)
            return;
        ItemDrop.ItemData item = recipe.m_item.m_itemData.Clone();
        item.m_dropPrefab = recipe.m_item.gameObject;
        ItemDrop.DropItem(item, amount, player.transform.position, player.transform.rotation);
    }
}
