// Stand-in for the game's assembly: Game and PlayerProfile (plain, only what Larder calls).
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;
    public static float m_foodRate = 1f;
    public static float m_staminaRate = 1f;
    public static float m_moveStaminaRate = 1f;
    public static float m_staminaRegenRate = 1f;

    public PlayerProfile m_playerProfile = new PlayerProfile();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    public static void UpdateWorldRates()
    {
        Dictionary<string, float> modifiers = ZoneSystem.instance != null ? ZoneSystem.instance.m_worldModifiers : null;
        float Rate(string key) => modifiers != null && modifiers.TryGetValue(key, out float value) ? value : 1f;
        m_foodRate = Rate("FoodRate");
        m_staminaRate = Rate("StaminaRate");
        m_moveStaminaRate = Rate("MoveStaminaRate");
        m_staminaRegenRate = Rate("StaminaRegenRate");
    }
}

// SavePlayerData keeps the character's state in memory; Save commits it, and LoadPlayerData reads the committed copy.
public class PlayerProfile
{
    public long m_playerID;
    public string m_playerName = "";
    public byte[] m_playerData;
    public byte[] m_savedPlayerData;

    public long GetPlayerID() => m_playerID;

    /// <summary>
    /// Only custom data and the inventory are packed, unlike the game's profile, which also keeps
    /// skills, foods and other player state.
    /// </summary>
    public void SavePlayerData(Player player)
    {
        var package = new ZPackage();
        package.Write(player.m_customData.Count);
        foreach (KeyValuePair<string, string> pair in player.m_customData)
        {
            package.Write(pair.Key);
            package.Write(pair.Value);
        }
        var inventory = new ZPackage();
        player.GetInventory().Save(inventory);
        package.Write(inventory.GetBase64());
        m_playerData = package.GetArray();
    }

    public bool Save()
    {
        if (m_playerData == null)
            return false;
        m_savedPlayerData = (byte[])m_playerData.Clone();
        return true;
    }

    public void LoadPlayerData(Player player)
    {
        if (m_savedPlayerData == null)
            return;
        var package = new ZPackage(m_savedPlayerData);
        player.m_customData.Clear();
        int count = package.ReadInt();
        for (int i = 0; i < count; i++)
            player.m_customData[package.ReadString()] = package.ReadString();
        player.GetInventory().Load(new ZPackage(package.ReadString()));
    }
}
