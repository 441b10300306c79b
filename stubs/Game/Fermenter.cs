// Stand-in for the game's assembly: Fermenter, content and start time kept in the ZDO (plain, only what Larder calls or patches).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Fermenter : MonoBehaviour
{
    public enum Status
    {
        Empty,
        Fermenting,
        Exposed,
        Ready
    }

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }

    public string m_name = "";
    public float m_fermentationDuration = 2400f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public bool m_hasRoof = true;
    /// <summary>
    /// This flag changes only when set from outside. The game works out exposure itself from the
    /// cover over the barrel.
    /// </summary>
    public bool m_exposed;
    public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid())
            return;
        m_nview.Register<int, bool>("RPC_AddItem", RPC_AddItem);
        m_nview.Register("RPC_Tap", RPC_Tap);
    }

    public int GetContent() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt(ZDOVars.s_content, 0) : 0;

    public ItemConversion GetConversion(int nameHash) => m_conversion.Find(c => c.m_from != null && c.m_from.name.GetStableHashCode() == nameHash);

    public string GetContentName()
    {
        ItemConversion conversion = GetConversion(GetContent());
        return conversion != null ? conversion.m_from.m_itemData.m_shared.m_name : "";
    }

    // Seconds since the barrel was filled, or -1 while it is empty.
    public double GetFermentationTime()
    {
        if (GetContent() == 0 || ZNet.instance == null)
            return -1.0;
        return TimeSpan.FromTicks(ZNet.instance.GetTime().Ticks - m_nview.GetZDO().GetLong(ZDOVars.s_startTime, 0L)).TotalSeconds;
    }

    public Status GetStatus()
    {
        if (GetContent() == 0)
            return Status.Empty;
        if (m_exposed)
            return Status.Exposed;
        return GetFermentationTime() > m_fermentationDuration ? Status.Ready : Status.Fermenting;
    }

    public string GetHoverText()
    {
        string text = GetContent() == 0 ? m_name + " ( empty )" : m_name + " ( " + GetContentName() + ", " + GetStatus() + " )";
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }

    public bool AddItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (GetStatus() != Status.Empty || item.m_dropPrefab == null)
            return false;
        int nameHash = item.m_dropPrefab.name.GetStableHashCode();
        if (GetConversion(nameHash) == null || !user.GetInventory().RemoveItem(item, 1))
            return false;
        m_nview.InvokeRPC("RPC_AddItem", nameHash, true);
        return true;
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || GetStatus() != Status.Ready)
            return false;
        m_nview.InvokeRPC("RPC_Tap");
        return true;
    }

    public void RPC_AddItem(long sender, int nameHash, bool single)
    {
        if (!m_nview.IsOwner() || GetContent() != 0 || GetConversion(nameHash) == null || ZNet.instance == null)
            return;
        m_nview.GetZDO().Set(ZDOVars.s_content, nameHash);
        m_nview.GetZDO().Set(ZDOVars.s_startTime, ZNet.instance.GetTime().Ticks);
    }

    public void RPC_Tap(long sender)
    {
        if (!m_nview.IsOwner() || GetStatus() != Status.Ready)
            return;
        ItemConversion conversion = GetConversion(GetContent());
        m_nview.GetZDO().Set(ZDOVars.s_content, 0);
        Drop(conversion.m_to, conversion.m_producedItems);
    }

    public void DropAllItems()
    {
        ItemConversion conversion = GetConversion(GetContent());
        if (conversion == null || !m_nview.IsOwner())
            return;
        m_nview.GetZDO().Set(ZDOVars.s_content, 0);
        Drop(conversion.m_from, 1);
    }

    public void Drop(ItemDrop prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.m_itemData.Clone();
        item.m_dropPrefab = prefab.gameObject;
        ItemDrop.DropItem(item, amount, transform.position + Vector3.up, transform.rotation);
    }
}
