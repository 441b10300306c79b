/*
 * Runs the food, eating and recovery settings in the sandbox world and checks their effects on
 * item data, eaten foods, the food HUD, regeneration and tooltips. Settings are changed through
 * Set by section and key, and several tests eat CookedMeat without adding it, relying on the
 * sandbox inventory already holding it. Dispose destroys the HUD root when a test built one.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FoodJobsTests : SandboxTest
{
    /// <summary>
    /// Only the HUD test sets this; Dispose checks it before destroying.
    /// </summary>
    GameObject hudRoot;

    Player P => World.Player;
    Inventory Bag => World.Player.GetInventory();
    ItemDrop.ItemData.SharedData Shared(string prefab) => World.Items.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;
    /// <summary>
    /// Items are looked up as "$item_" plus the given name, so callers pass lower-case names.
    /// </summary>
    void Eat(string name) => P.UseItem(Bag, Bag.GetItem("$item_" + name), true);
    Player.Food Food(string name) => P.GetFoods().Single(food => food.m_name == name);

    [Fact]
    public void FoodAndMeadSettingsChangeTheItemsAndTheDurationModifierScalesThem()
    {
        var meat = Shared("CookedMeat");
        Set("Food: CookedMeat", "Health", 60f);
        Set("2 - Foods", "Duration Modifier", 2f);
        Set("Mead: MeadTasty", "StaminaRegenModifier", 1f);
        // Health 60 is written to the item; burn time 2400 is its 1200 doubled by Duration
        // Modifier 2.
        Assert.Equal((60f, 2400f), (meat.m_food, meat.m_foodBurnTime));
        Bag.AddItem(World.Items.GetItemPrefab("MeadTasty"), 1);
        Eat("meadtasty");
        Eat("cookedmeat");
        var tasty = P.m_seman.m_statusEffects.Single(effect => effect.m_name == "Tasty");
        // The eaten mead's effect shows the changed regen multiplier of 2, while the prefab's
        // status effect still reads 1.5.
        Assert.Equal((2f, 1200f), (tasty.m_staminaRegenMultiplier, tasty.m_ttl));
        Assert.Equal(1.5f, Shared("MeadTasty").m_consumeStatusEffect.m_staminaRegenMultiplier);
        Assert.Equal(60f, Food("CookedMeat").m_health);
        World.Dispose();
        // Disposing the world brings the meat back to 40 health and 1200 s.
        Assert.Equal((40f, 1200f), (meat.m_food, meat.m_foodBurnTime));
    }

    [Fact]
    public void EatingSettingsChangeSlotsEatingAgainDegradationAndAutoEat()
    {
        Bag.AddItem(World.Items.GetItemPrefab("Honey"), 1);
        foreach (var name in new[] { "Bread", "Jam" })
            Bag.AddItem(World.Item(name, 10, 10, 0, 600).gameObject, 1);
        Set("3 - Eating", "Food Slots", 4);
        foreach (var name in new[] { "cookedmeat", "honey", "bread", "jam" }) Eat(name);
        // With four slots, all four foods are held at once.
        Assert.Equal(4, P.GetFoods().Count);

        Set("3 - Eating", "Eat Again Threshold", 1f);
        Set("3 - Eating", "Degradation Curve", 1f);
        World.Frames(10);
        var meat = Food("CookedMeat");
        // Degradation Curve 1 makes health fall in step with the time left: 40 × time / 1200.
        Assert.Equal(40f * meat.m_time / 1200f, meat.m_health, 3);
        Eat("cookedmeat");
        // Eat Again Threshold 1 allows eating the same food again, resetting its time to 1200 and
        // using one from the stack, which leaves 3.
        Assert.Equal((1200f, 3), (meat.m_time, Bag.CountItems("$item_cookedmeat")));

        Set("3 - Eating", "Eat From Food Slots Automatically", false);
        Set("3 - Eating", "Allow Auto Eat", true);
        Set("3 - Eating", "Auto Eat", true);
        // A clone of the meat stack placed at grid (7, 3), which MantleFoodSlots makes a food
        // slot, so auto eat can take from it.
        var spare = Bag.GetItem("$item_cookedmeat").Clone();
        spare.m_gridPos = new Vector2i(7, 3);
        Bag.m_inventory.Add(spare);
        World.MantleFoodSlots((7, 3));
        meat.m_time = 1;
        World.Frames(10);
        Assert.True(Food("CookedMeat").m_time > 1190);
        // Auto eat takes from the slot stack, dropping it from 3 to 2, while the stack at (0, 0)
        // keeps 3.
        Assert.Equal((3, 2), (Bag.GetItemAt(0, 0).m_stack, spare.m_stack));
    }

    [Fact]
    public void EatingSettingsShapeTheFoodHud()
    {
        hudRoot = new GameObject("hudroot");
        var hud = hudRoot.AddComponent<Hud>();
        T Part<T>(GameObject parent, string name) where T : Component
        {
            var part = new GameObject(name);
            part.transform.SetParent(parent.transform);
            return part.AddComponent<T>();
        }
        // Three slot parents named food0 to food2, each with a bar, an icon and a time text as
        // children.
        var slots = Enumerable.Range(0, 3).Select(index => Part<Transform>(hudRoot, "food" + index)).ToArray();
        hud.m_foodBars = slots.Select(slot => Part<Image>(slot.gameObject, "bar")).ToArray();
        hud.m_foodIcons = slots.Select(slot => Part<Image>(slot.gameObject, "icon")).ToArray();
        hud.m_foodTime = slots.Select(slot => Part<TMP_Text>(slot.gameObject, "time")).ToArray();
        hud.m_healthText = Part<TMP_Text>(hudRoot, "health");
        Eat("cookedmeat");

        Set("3 - Eating", "Food Slots", 4);
        Set("3 - Eating", "Food Timers Mode", ZalraRia.Larder.Runtime.Adopted.FeastMaster.FoodTimers.Never);
        Set("3 - Eating", "Hide Health Number", true);
        hudRoot.SendMessage("Update");
        // Four slots grow the bar array to 4, Never hides the timer text and the health number is
        // hidden.
        Assert.Equal(4, hud.m_foodBars.Length);
        Assert.False(hud.m_foodTime[0].gameObject.activeSelf);
        Assert.False(hud.m_healthText.gameObject.activeSelf);

        Set("3 - Eating", "Food Slots", 2);
        hudRoot.SendMessage("Update");
        // With two slots only the first two slot parents stay active.
        Assert.Equal(new[] { true, true, false, false }, hud.m_foodBars.Select(bar => bar.transform.parent.gameObject.activeSelf));
    }

    [Fact]
    public void RecoverySettingsChangeHealingRegenerationRestAndTheVigorTooltip()
    {
        var meat = Bag.GetItem("$item_cookedmeat");
        Eat("cookedmeat");
        Set("Food: CookedMeat", "HealthRegen", 10f);
        Set("4 - Recovery", "Continuous Food Healing", true);
        P.m_health = 20;
        World.Frames(1);
        // With HealthRegen 10 and continuous healing, one frame heals 0.1 from 20.
        Assert.Equal(20.1f, P.m_health, 3);

        Set("4 - Recovery", "Stamina Regen Multiplier", 2f);
        P.m_stamina = 40;
        World.Frames(1);
        // At multiplier 2 one frame takes stamina from 40 to 41.8.
        Assert.Equal(41.8f, P.m_stamina, 3);
        Set("4 - Recovery", "Encumbered Regen Fraction", 1f);
        P.m_encumbered = true;
        World.Frames(1);
        // Encumbered Regen Fraction 1 keeps stamina rising while encumbered.
        Assert.True(P.m_stamina > 41.8f);
        P.m_encumbered = false;
        Set("4 - Recovery", "Stamina Regen Delay", 3f);
        P.UseStamina(5);
        // Spending stamina sets the regen timer to the configured 3 s delay.
        Assert.Equal(3f, P.m_staminaRegenTimer);

        Set("4 - Recovery", "Rest Delay", 1f);
        Set("4 - Recovery", "Rested Duration", 600f);
        P.m_resting = true;
        World.Frames(11);
        // With Rest Delay 1, eleven frames of resting give Rested with the configured 600 s.
        Assert.Equal(600f, P.m_seman.m_statusEffects.Single(effect => effect.m_name == "Rested").m_ttl);

        Set("4 - Recovery", "Vigor Per Stamina Point", 1f);
        // At one vigor per stamina point the meat's tooltip reads Vigor: 30.
        Assert.Contains("Vigor: 30", ItemDrop.ItemData.GetTooltip(meat, 1, false, 0));
    }

    public override void Dispose()
    {
        if (hudRoot) Object.Destroy(hudRoot);
        base.Dispose();
    }
}
