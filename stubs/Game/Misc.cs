// Stand-in for the game's assembly: small helper types (plain, only what Larder calls).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>
    /// This stub hashes differently from the game, so its values cannot be compared with hashes the
    /// game itself produced.
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}

public static class ZDOVars
{
    public static readonly int s_owner = "owner".GetStableHashCode();
    public static readonly int s_ownerName = "ownerName".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
    public static readonly int s_playerName = "playerName".GetStableHashCode();
    public static readonly int s_stamina = "stamina".GetStableHashCode();
    public static readonly int s_wakeup = "wakeup".GetStableHashCode();
    public static readonly int s_content = "Content".GetStableHashCode();
    public static readonly int s_startTime = "StartTime".GetStableHashCode();
}

public class BaseAI : MonoBehaviour
{
    public static bool IsEnemy(Character a, Character b)
    {
        if (a.m_faction == b.m_faction)
            return false;
        bool aPlayer = a.m_faction == Character.Faction.Players, bPlayer = b.m_faction == Character.Faction.Players;
        return !(aPlayer && b.m_tamed || bPlayer && a.m_tamed);
    }
}

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public override string ToString() => $"({x}, {y})";
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;
    public List<string> m_messages = new List<string>();

    public void Awake() => instance = this;

    /// <summary>
    /// Messages are only recorded as text in m_messages here, while the game shows them on its HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => m_messages.Add(type + ": " + text);
}

public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public bool m_enabled = true;
    public List<long> m_permitted = new List<long>();

    /// <summary>
    /// The flash and wardCheck arguments are ignored in this stub; in the game, flash makes a ward
    /// that denies access flash.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long player = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        foreach (PrivateArea area in Object.FindObjectsOfType<PrivateArea>())
            if (area.m_enabled && Vector3.Distance(area.transform.position, point) < area.m_radius + radius &&
                !area.m_permitted.Contains(player))
                return false;
        return true;
    }
}

public class Localization
{
    public static Localization instance;
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$[\w.]+", m => m_translations.TryGetValue(m.Value.Substring(1), out string t) ? t : m.Value);
}

public class HitData
{
    public enum HitType
    {
        Undefined,
        EnemyHit,
        Drowning
    }

    public struct DamageTypes
    {
        public float m_damage;
    }

    public DamageTypes m_damage;
    public HitType m_hitType;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_requireOnlyOneIngredient;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";

    public string GetHoverText() => Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Split,
        Move,
        Drop
    }

    public Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public Dictionary<string, float> m_worldModifiers = new Dictionary<string, float>();

    public void Awake() => instance = this;

    public void UpdateWorldRates() => Game.UpdateWorldRates();
}
