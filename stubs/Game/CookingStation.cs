// Stand-in for the game's assembly: CookingStation, slots kept in the ZDO and cooked against network time (plain, only what Larder calls or patches).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CookingStation : MonoBehaviour
{
    public enum Status
    {
        NotDone,
        Done,
        Burnt
    }

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    public class ItemMessage
    {
        public ItemDrop m_item;
        public string m_message = "";
    }

    public string m_name = "";
    public Skills.SkillType m_skill = Skills.SkillType.Cooking;
    public bool m_canOvercookItems = true;
    public ItemDrop m_overCookedItem;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public List<ItemMessage> m_incompatibleItems = new List<ItemMessage>();
    public Transform[] m_slots = new Transform[3];
    public ZNetView m_nview;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void Update() => UpdateCooking();

    public void GetSlot(int slot, out string itemName, out float cookedTime, out Status status, out bool cheated)
    {
        ZDO zdo = m_nview.GetZDO();
        itemName = zdo.GetString("slot" + slot, "");
        cookedTime = zdo.GetFloat("slot" + slot + "_time", 0f);
        status = (Status)zdo.GetInt("slot" + slot + "_status", 0);
        cheated = zdo.GetBool("slot" + slot + "_cheated", false);
    }

    public void SetSlot(int slot, string itemName, float cookedTime, Status status, bool cheated, long cook = 0L)
    {
        ZDO zdo = m_nview.GetZDO();
        zdo.Set("slot" + slot, itemName);
        zdo.Set("slot" + slot + "_time", cookedTime);
        zdo.Set("slot" + slot + "_status", (int)status);
        zdo.Set("slot" + slot + "_cheated", cheated);
        zdo.Set("slot" + slot + "_cook", cook);
    }

    public int GetFreeSlot()
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out string itemName, out _, out _, out _);
            if (itemName == "")
                return i;
        }
        return -1;
    }

    public ItemConversion GetItemConversion(string itemName) => m_conversion.Find(c => c.m_from != null && c.m_from.name == itemName);

    public bool IsItemAllowed(ItemDrop.ItemData item) => item.m_dropPrefab != null && GetItemConversion(item.m_dropPrefab.name) != null;

    public bool IsItemDone(string itemName) =>
        m_overCookedItem != null && itemName == m_overCookedItem.name || m_conversion.Exists(c => c.m_to != null && c.m_to.name == itemName);

    public ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion conversion in m_conversion)
        {
            ItemDrop.ItemData item = conversion.m_from != null ? inventory.GetItem(conversion.m_from.m_itemData.m_shared.m_name) : null;
            if (item != null)
                return item;
        }
        return null;
    }

    // Time since the last update is added to every filled slot: past the cook time the dish is done,
    // past twice that it burns where overcooking is allowed.
    public void UpdateCooking()
    {
        // Slots cook here with no check for a lit fire, unlike the game's station, which cooks
        // only over fire.
        if (m_nview == null || !m_nview.IsOwner() || ZNet.instance == null)
            return;
        ZDO zdo = m_nview.GetZDO();
        long now = ZNet.instance.GetTime().Ticks;
        float dt = (float)TimeSpan.FromTicks(now - zdo.GetLong(ZDOVars.s_startTime, now)).TotalSeconds;
        zdo.Set(ZDOVars.s_startTime, now);
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out string itemName, out float cookedTime, out Status status, out bool cheated);
            ItemConversion conversion = m_conversion.Find(c => c.m_from != null && c.m_from.name == itemName || c.m_to != null && c.m_to.name == itemName);
            if (conversion == null)
                continue;
            cookedTime += dt;
            long cook = zdo.GetLong("slot" + i + "_cook", 0L);
            if (m_canOvercookItems && m_overCookedItem != null && cookedTime > conversion.m_cookTime * 2f)
                SetSlot(i, m_overCookedItem.name, cookedTime, Status.Burnt, cheated, cook);
            else if (cookedTime > conversion.m_cookTime)
                SetSlot(i, conversion.m_to.name, cookedTime, Status.Done, cheated, cook);
            else
                SetSlot(i, itemName, cookedTime, status, cheated, cook);
        }
    }

    /// <summary>
    /// The slot is written straight into the ZDO without asking its owner, whereas the game sends
    /// adding an item to the owner through an RPC.
    /// </summary>
    public bool CookItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_nview == null || !m_nview.IsValid() || !IsItemAllowed(item))
            return false;
        int slot = GetFreeSlot();
        if (slot < 0 || !user.GetInventory().RemoveItem(item, 1))
            return false;
        SetSlot(slot, item.m_dropPrefab.name, 0f, Status.NotDone, item.m_cheated);
        return true;
    }

    // Takes the first done (or burnt) item off into the user's inventory, with the crafting bonus of
    // the inventory screen, and raises the user's skill; with nothing done, places a raw item from
    // the user's inventory.
    public bool OnInteract(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_nview == null || !m_nview.IsValid())
            return false;
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out string itemName, out _, out _, out _);
            if (itemName == "" || !IsItemDone(itemName))
                continue;
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemName) : null;
            if (prefab == null)
                return false;
            int amount = 1;
            InventoryGui gui = InventoryGui.instance;
            if (gui != null && System.Random.Shared.NextDouble() < gui.m_craftBonusChance)
                amount += gui.m_craftBonusAmount;
            if (user.GetInventory().AddItem(prefab, amount) == null)
                return false;
            SetSlot(i, "", 0f, Status.NotDone, false);
            if (user is Player player)
                player.RaiseSkill(m_skill);
            return true;
        }
        ItemDrop.ItemData raw = FindCookableItem(user.GetInventory());
        return raw != null && CookItem(user, raw);
    }

    public string GetHoverText()
    {
        var text = new StringBuilder(m_name);
        for (int i = 0; m_nview != null && m_nview.IsValid() && i < m_slots.Length; i++)
        {
            GetSlot(i, out string itemName, out _, out Status status, out _);
            if (itemName != "")
                text.Append('\n').Append(itemName).Append(" (").Append(status).Append(')');
        }
        return Localization.instance != null ? Localization.instance.Localize(text.ToString()) : text.ToString();
    }
}
