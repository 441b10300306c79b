/*
 * Drives the kitchen and eating features in a sandbox world. Each test writes config values with
 * Set, advances frames, then reads the cooking station slot, the fermenter status, dropped items
 * or the player's eaten foods. The helpers share the world's one station, fermenter and player, so
 * Cook always fills slot 0 and Dish reads that slot back. Frame counts are picked to fall on
 * either side of the moment a timer or a top-up should act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class KitchenJobsTests : SandboxTest
{
    /// <summary>
    /// Discards the slot's time, status and last flag, so assertions compare only the item name.
    /// </summary>
    string Dish(int slot = 0)
    {
        World.Station.GetSlot(slot, out string item, out _, out _, out _);
        return item;
    }

    void Cook() => World.Station.SetSlot(0, "RawMeat", 0f, CookingStation.Status.NotDone, false);

    void Ferment() => World.Fermenter.RPC_AddItem(0, "MeadBaseTasty".GetStableHashCode(), true);

    /// <summary>
    /// Uses the cooked meat from the player's inventory and returns the food entry it made; Single
    /// fails the test if there is no such entry or more than one.
    /// </summary>
    Player.Food EatMeat()
    {
        World.Player.UseItem(null, World.Player.GetInventory().GetItem("$item_cookedmeat"), true);
        return World.Player.GetFoods().Single(food => food.m_name == "CookedMeat");
    }

    /// <summary>
    /// Builds a tombstone whose owner id decides whether taking from it counts as the player's own
    /// retrieval, and puts one of the named item inside.
    /// </summary>
    Container Tomb(long owner, string item)
    {
        var tomb = World.Piece("Player_tombstone");
        var grave = tomb.AddComponent<Container>();
        tomb.AddComponent<TombStone>().Setup("Cook", owner);
        grave.GetInventory().AddItem(World.Items.GetItemPrefab(item), 1);
        return grave;
    }

    [Fact]
    public void KitchenSettingsTimeStationsAndFermentersAndScaleFeasts()
    {
        // An overcooked result is set so the burn check means something: with burning off, the
        // meat must stay CookedMeat even though a burnt item exists.
        World.Station.m_overCookedItem = World.Item("BurntMeat", 0, 0, 0, 0);
        Set("Station: piece_cookingstation", "RawMeat", 10f);
        Set("6 - Kitchen", "Cook Time Multiplier", .5f);
        Set("6 - Kitchen", "Food Can Burn", false);
        Set("6 - Kitchen", "Fermentation Time Multiplier", .01f);
        Set("6 - Kitchen", "Tap Yield Multiplier", .5f);
        Set("6 - Kitchen", "Feast Stack Multiplier", .5f);
        Set("6 - Kitchen", "Feast Servings Multiplier", 2f);
        Set("6 - Kitchen", "Feast Hover Servings", true);
        // With the 10 second cook time halved, the meat is still raw after 40 frames and cooked by
        // 60. The fermenter, at a hundredth of its time, is still fermenting at 40 frames.
        Cook();
        Ferment();
        World.Frames(40);
        Assert.Equal("RawMeat", Dish());
        Assert.Equal(Fermenter.Status.Fermenting, World.Fermenter.GetStatus());
        World.Frames(20);
        Assert.Equal("CookedMeat", Dish());
        World.Frames(190);
        Assert.Equal("CookedMeat", Dish());
        Assert.Equal(Fermenter.Status.Ready, World.Fermenter.GetStatus());
        World.Fermenter.RPC_Tap(0);
        // The tapped mead drops as one stack of 3 under the halved tap yield.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ItemDrop>(), drop => drop.name.StartsWith("MeadTasty") && drop.m_itemData.m_stack == 3);

        var feast = World.Item("FeastMeat", 30, 30, 0, 1800).m_itemData.Clone();
        feast.m_stack = 20;
        var bag = new Inventory("bag", null, 4, 4);
        Assert.True(bag.AddItem(feast));
        // Halving the feast stack size splits 20 portions into two stacks of 10 in a bag with room
        // for both.
        Assert.Equal(new[] { 10, 10 }, bag.GetAllItems().Select(item => item.m_stack));
        var table = World.Piece("FeastMeat_table").AddComponent<Feast>();
        table.m_name = "Meat feast";
        // The servings multiplier and the hover switch give 20 servings and a count line under the
        // name.
        Assert.Equal(20, table.GetServingsLeft());
        Assert.Equal("Meat feast\n20 / 20", table.GetHoverText());
    }

    [Fact]
    public void CheatsCookAtOnceHoldFoodAndEatAgainOnlyOnTheAuthority()
    {
        Set("9 - Cheats", "Instant Kitchen", true);
        Set("9 - Cheats", "Eat Anything", true);
        Set("9 - Cheats", "Endless Food", true);
        var meat = EatMeat();
        Cook();
        Ferment();
        World.Frames(20);
        Assert.Equal("CookedMeat", Dish());
        Assert.Equal(Fermenter.Status.Ready, World.Fermenter.GetStatus());
        // Endless Food holds the eaten meat's time at 1200 over 20 frames. Once it is off the time
        // starts falling, yet Eat Anything still allows eating the same food again.
        Assert.Equal(1200f, meat.m_time);
        Set("9 - Cheats", "Endless Food", false);
        World.Frames(20);
        Assert.True(World.Player.CanEat(meat.m_item, false));

        // Leaving the server role puts the cheats behind the authority gate. Eating again is
        // refused, the food timer runs down, and fresh raw meat is no longer cooked at once; the
        // diagnostics record the blocked gate.
        ZNet.instance.m_isServer = false;
        World.Frames(20);
        Assert.False(World.Player.CanEat(meat.m_item, false));
        Assert.True(meat.m_time < 1198f);
        // The slot still holds cooked meat from the first part, so it is emptied before Cook
        // places new raw meat.
        World.Station.SetSlot(0, "", 0f, CookingStation.Status.NotDone, false);
        Cook();
        World.Frames(20);
        Assert.Equal("RawMeat", Dish());
        Assert.Contains("cheat gate: blocked: Cheats belongs to the server", World.Capability<Func<IReadOnlyList<string>>>("cyribex.diagnostics.com.cyribex.larder")());
    }

    [Fact]
    public void TopUpEatsFromFoodSlotsOnceAwakeAfterEmptyingOwnTombAndAutomatically()
    {
        Set("3 - Eating", "Eat From Food Slots Automatically", false);
        World.MantleFoodSlots((0, 0), (2, 0), (3, 0));
        // With automatic eating off, nothing is eaten in the first 5 frames; the spawn top-up acts
        // later and has eaten cooked meat by frame 15.
        World.Frames(5);
        Assert.Empty(World.Player.GetFoods());
        World.Frames(10);
        Assert.Equal("CookedMeat", Assert.Single(World.Player.GetFoods()).m_name);

        // Owner 77 is the tested player's own tomb, so taking everything from it counts as a
        // retrieval and eats the honey within two frames.
        Tomb(77, "Honey").RPC_TakeAllResponse(0, true);
        World.Frames(2);
        Assert.Contains(World.Player.GetFoods(), food => food.m_name == "Honey");

        World.Player.GetInventory().AddItem(World.Item("Bread", 20, 20, 0, 1000).gameObject, 1);
        // Bread added to the inventory stays uneaten while automatic eating is off; switching it
        // on eats the bread within 25 frames.
        World.Frames(30);
        Assert.Equal(2, World.Player.GetFoods().Count);
        Set("3 - Eating", "Eat From Food Slots Automatically", true);
        World.Frames(25);
        Assert.Contains(World.Player.GetFoods(), food => food.m_name == "Bread");
    }

    [Fact]
    public void TopUpIgnoresAnotherPlayersTombAndCountsItemsMovedOutOfOwnTomb()
    {
        Set("3 - Eating", "Eat From Food Slots Automatically", false);
        World.MantleFoodSlots((0, 0), (2, 0), (3, 0));
        World.Item("Bread", 20, 20, 0, 1000);
        World.Frames(15);
        // Owner 78 is another player, so taking from that tomb starts no top-up and the player
        // keeps only the first food.
        Tomb(78, "Honey").RPC_TakeAllResponse(0, true);
        World.Frames(2);
        Assert.Single(World.Player.GetFoods());

        var grave = Tomb(77, "Bread");
        var gui = World.Piece("InventoryGui").AddComponent<InventoryGui>();
        var grid = gui.gameObject.AddComponent<InventoryGrid>();
        gui.m_currentContainer = grave;
        grid.m_inventory = grave.GetInventory();
        // Moving one item out of the player's own tomb through the inventory GUI also counts as a
        // retrieval. The foods then read CookedMeat, Honey, Bread, so the honey taken earlier from
        // the other tomb is only eaten now.
        gui.OnSelectedItem(grid, grave.GetInventory().GetItemAt(0, 0), new Vector2i(0, 0), InventoryGrid.Modifier.Move);
        World.Frames(2);
        Assert.Equal(new[] { "CookedMeat", "Honey", "Bread" }, World.Player.GetFoods().Select(food => food.m_name));
    }
}
