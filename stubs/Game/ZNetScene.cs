// Stand-in for the game's assembly: ZNetScene (plain, only what Larder calls).
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab != null && prefab.name == name);

    public GameObject FindInstance(ZDOID id)
    {
        foreach (ZNetView view in Object.FindObjectsOfType<ZNetView>())
            if (view.IsValid() && view.GetZDO().m_uid == id)
                return view.gameObject;
        return null;
    }
}
