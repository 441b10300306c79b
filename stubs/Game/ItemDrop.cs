// Stand-in for the game's assembly: ItemDrop and its item data (plain, only what Larder calls).
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType
        {
            None,
            Material,
            Consumable,
            Misc
        }

        // Shared by every item of one kind, so Clone keeps the reference.
        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_consumeStatusEffect;
            public Attack m_attack = new Attack();
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;
        public Vector2i m_gridPos;
        public bool m_equipped;
        public bool m_cheated;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        // The item's name, then its food values for food.
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1)
        {
            SharedData shared = item.m_shared;
            string text = shared.m_name;
            if (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f)
                text += "\n$item_food_health: " + shared.m_food + "\n$item_food_stamina: " + shared.m_foodStamina +
                        "\n$item_food_eitr: " + shared.m_foodEitr + "\n$item_food_duration: " + shared.m_foodBurnTime +
                        "\n$item_food_regen: " + shared.m_foodRegen;
            return text;
        }
    }

    public ItemData m_itemData = new ItemData();

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        GameObject dropped = Object.Instantiate(item.m_dropPrefab);
        dropped.transform.position = position;
        dropped.transform.rotation = rotation;
        ItemDrop drop = dropped.GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        return drop;
    }
}
