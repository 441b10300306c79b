// Stand-in for the game's assembly: ObjectDB, the item and recipe database (plain, only what Larder calls).
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        UpdateRegisters();
    }

    public void UpdateRegisters()
    {
        foreach (GameObject prefab in m_items)
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop != null)
                drop.m_itemData.m_dropPrefab = prefab;
        }
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(prefab => prefab != null && prefab.name == name);
}
