// Stand-in for the game's assembly: Feast, a placed feast that players eat from one serving at a time (plain, only what Larder patches).
using UnityEngine;

public class Feast : MonoBehaviour
{
    public string m_name = "";
    public ItemDrop m_food;
    public int m_servings = 10;
    public ZNetView m_nview;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public int GetServingsLeft() =>
        m_nview != null && m_nview.IsValid() ? Mathf.Max(0, m_servings - m_nview.GetZDO().GetInt("eaten", 0)) : 0;

    // Eats one serving of the feast's food; the last one removes the feast.
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_food == null || GetServingsLeft() <= 0 || user is not Player player)
            return false;
        ItemDrop.ItemData food = m_food.m_itemData.Clone();
        food.m_dropPrefab = m_food.gameObject;
        if (!player.CanEat(food, true) || !player.EatFood(food))
            return false;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set("eaten", zdo.GetInt("eaten", 0) + 1);
        if (GetServingsLeft() <= 0)
            Destroy(gameObject);
        return true;
    }

    public string GetHoverText() => Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;
}
