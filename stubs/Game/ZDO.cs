// Stand-in for the game's assembly: ZDO, ZDOID and ZDOMan (plain, only what Larder calls).
using System;
using System.Collections.Generic;

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;

    public long m_userID;
    public uint m_id;

    public ZDOID(long userID, uint id)
    {
        m_userID = userID;
        m_id = id;
    }

    public bool IsNone() => m_userID == 0L && m_id == 0u;

    public bool Equals(ZDOID other) => m_userID == other.m_userID && m_id == other.m_id;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(m_userID, m_id);
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => m_userID + ":" + m_id;
}

// String keys are stored under their stable hash, so both key forms reach the same value.
public class ZDO
{
    public ZDOID m_uid;
    public int m_prefab;
    public long m_owner;
    public Dictionary<int, long> m_longs = new Dictionary<int, long>();
    public Dictionary<int, int> m_ints = new Dictionary<int, int>();
    public Dictionary<int, float> m_floats = new Dictionary<int, float>();
    public Dictionary<int, string> m_strings = new Dictionary<int, string>();

    public ZDO(ZDOID uid, int prefab)
    {
        m_uid = uid;
        m_prefab = prefab;
    }

    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public bool HasOwner() => m_owner != 0L;

    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;
    public void Set(int hash, string value) => m_strings[hash] = value;
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);

    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out string v) ? v : defaultValue;
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
}

public class ZDOMan
{
    public static ZDOMan instance;
    public Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    public uint m_nextUid = 1u;

    public ZDO CreateNewZDO(int prefab)
    {
        // Takes no position in this stub, and every new ZDO is owned by this peer; the game's
        // version also places the ZDO at a position.
        var zdo = new ZDO(new ZDOID(ZNet.GetUID(), m_nextUid++), prefab) { m_owner = ZNet.GetUID() };
        m_objectsByID.Add(zdo.m_uid, zdo);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
}
