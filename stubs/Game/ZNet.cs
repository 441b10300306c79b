// Stand-in for the game's assembly: ZNet, a single-process network where this peer is the server (plain, only what Larder calls).
using System;
using System.Collections.Generic;
using UnityEngine;

public class World
{
    public string m_name = "";
    public long m_uid;
}

public class ZNet : MonoBehaviour
{
    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
    }

    public static ZNet instance;
    public static long s_uid = 1L;

    public bool m_isServer = true;
    public bool m_isDedicated;
    public World m_world;
    public double m_netTime;

    public void Awake()
    {
        instance = this;
        ZDOMan.instance = new ZDOMan();
    }

    public void Update() => m_netTime += Time.deltaTime;

    public void OnDestroy()
    {
        if (instance != this)
            return;
        instance = null;
        ZDOMan.instance = null;
    }

    /// <summary>
    /// This is fixed to s_uid here, so every peer ID in this stub is the same; the game returns
    /// this session's ID.
    /// </summary>
    public static long GetUID() => s_uid;
    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;
    public World GetWorld() => m_world;
    public long GetWorldUID() => m_world != null ? m_world.m_uid : 0L;
    public double GetTimeSeconds() => m_netTime;
    public DateTime GetTime() => new DateTime(TimeSpan.FromSeconds(m_netTime).Ticks);

    public List<PlayerInfo> GetPlayerList()
    {
        var list = new List<PlayerInfo>();
        foreach (Player player in Player.s_players)
            if (player != null && player.m_nview != null && player.m_nview.IsValid())
                list.Add(new PlayerInfo { m_name = player.GetHoverName(), m_characterID = player.m_nview.GetZDO().m_uid });
        return list;
    }
}
