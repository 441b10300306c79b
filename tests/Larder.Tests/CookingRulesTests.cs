/*
 * Checks the cooking rules through their static entry points: perk values scaled by skill level,
 * the XpScope state, StationRpc.ApplyAdd filling station slots, and DishDiscovery's first-time
 * record. xUnit builds a new instance for each test, so each test gets its own temporary config
 * file, which the constructor passes to CookingSettings.Initialize before any setting is read.
 * Dispose then resets the process-wide state: it shuts the settings down, force-closes any XpScope
 * a failed test left open, destroys the objects made through Make and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

namespace Larder.Tests;

public class CookingSkillTests : IDisposable
{
    private readonly string configPath = Path.Combine(Path.GetTempPath(), "larder-cooking-" + Guid.NewGuid().ToString("N") + ".cfg");
    private readonly List<GameObject> objects = new();

    public CookingSkillTests() => CookingSettings.Initialize(new ConfigFile(configPath, false));

    public void Dispose()
    {
        CookingSettings.Shutdown();
        XpScope.End(true);
        foreach (var o in objects) UnityEngine.Object.Destroy(o);
        File.Delete(configPath);
    }

    /// <summary>
    /// Each created GameObject is recorded so Dispose can destroy it even when an assertion fails
    /// partway through a test.
    /// </summary>
    private T Make<T>(string name) where T : Component
    {
        var o = new GameObject(name);
        objects.Add(o);
        return o.AddComponent<T>();
    }

    [Fact]
    public void PerksGrowWithTheLevelUpToTheSetting()
    {
        KitchenSettings.ExtraFoodChance.Entry.Value = 40f;
        KitchenSettings.IngredientSaveChance.Entry.Value = 20f;
        KitchenSettings.CookingSpeed.Entry.Value = 50f;
        KitchenSettings.ExtraBurnTime.Entry.Value = 100f;
        KitchenSettings.FermentingSpeed.Entry.Value = 80f;

        // A chance is the setting as a fraction times level/100, so 40 at level 50 gives 0.2;
        // level 150 counts as 100 and gives 0.4.
        Assert.Equal(0f, Perks.ExtraFoodChance(0f));
        Assert.Equal(0.2f, Perks.ExtraFoodChance(50f), 4);
        Assert.Equal(0.4f, Perks.ExtraFoodChance(150f), 4);
        Assert.Equal(0.1f, Perks.IngredientSaveChance(50f), 4);
        // Speed values start at 1 and add the scaled setting, so 1 + 0.5 × 0.5 = 1.25 and
        // fermenting at 100 gives 1.8, while burn time at 100 is the bare fraction 1.
        Assert.Equal(1f, Perks.CookingSpeed(0f));
        Assert.Equal(1.25f, Perks.CookingSpeed(50f), 4);
        Assert.Equal(1f, Perks.ExtraBurnTime(100f), 4);
        Assert.Equal(1.8f, Perks.FermentingSpeed(100f), 4);
        Assert.True(Perks.ExtraFoodAmount >= 1);
    }

    [Fact]
    public void XpScopeOpensOnceAndHandsOutItsDiscoveryOnce()
    {
        var dish = new ItemDrop.ItemData();
        Assert.False(XpScope.Active);
        // A unit count of 0 reads back as 1, whereas the later Begin with 3 keeps 3.
        Assert.True(XpScope.Begin(dish, "CookedMeat", 0));
        Assert.True(XpScope.Active);
        Assert.Same(dish, XpScope.Dish);
        Assert.Equal(1, XpScope.Units);

        // A nested scope opens nothing, and ending it leaves the outer one open.
        Assert.False(XpScope.Begin(null, "Other", 4));
        XpScope.End(false);
        Assert.True(XpScope.Active);

        Assert.Equal("CookedMeat", XpScope.TakeDiscoverable());
        Assert.Null(XpScope.TakeDiscoverable());

        // Pause returns whether the scope was already paused: false here and true on the second
        // call. Resume(true) therefore leaves it paused, and only the first value reopens it, so
        // pauses can nest.
        var was = XpScope.Pause();
        Assert.False(XpScope.Active);
        Assert.True(XpScope.Pause());
        XpScope.Resume(true);
        Assert.False(XpScope.Active);
        XpScope.Resume(was);
        Assert.True(XpScope.Active);

        XpScope.End(true);
        Assert.False(XpScope.Active);
        Assert.Null(XpScope.Dish);
        Assert.True(XpScope.Begin(null, null, 3));
        Assert.Equal(3, XpScope.Units);
        Assert.Null(XpScope.TakeDiscoverable());
    }

    [Fact]
    public void ApplyAddPlacesIntoFreeSlotsWithTheLevelAndRefusesAFullStation()
    {
        // The singleton is static, so it is created only if an earlier test has not already done
        // so.
        ZDOMan.instance ??= new ZDOMan();
        var raw = Make<ItemDrop>("RawMeat");
        var cooked = Make<ItemDrop>("CookedMeat");
        var station = Make<ZNetView>("piece_cookingstation").gameObject.AddComponent<CookingStation>();
        station.m_slots = new Transform[2];
        station.m_conversion.Add(new CookingStation.ItemConversion { m_from = raw, m_to = cooked });
        var calls = new List<(int Slot, bool Placed)>();
        void Add(string prefab, bool cheated, float level) =>
            StationRpc.ApplyAdd(station, ZNet.GetUID(), prefab, cheated, level, (slot, placed) => calls.Add((slot, placed)));

        Add("RawMeat", false, 40f);
        Add("Stone", false, 10f);
        Add("RawMeat", true, 75f);
        Add("RawMeat", false, 10f);

        // Refusals still call the callback, with slot -1: Stone has no conversion, and the fourth
        // add finds both slots taken. The cheated flag and the level are stored per slot.
        Assert.Equal(new[] { (0, true), (-1, false), (1, true), (-1, false) }, calls);
        var zdo = station.m_nview.GetZDO();
        station.GetSlot(1, out var name, out var time, out var status, out var cheatedSlot);
        Assert.Equal(("RawMeat", 0f, CookingStation.Status.NotDone, true), (name, time, status, cheatedSlot));
        Assert.Equal(40f, StationSlots.Level(zdo, 0));
        Assert.Equal(75f, StationSlots.Level(zdo, 1));

        // Exceptions thrown by the callback reach the caller.
        station.SetSlot(0, "", 0f, CookingStation.Status.NotDone, false);
        Assert.Throws<InvalidOperationException>(() =>
            StationRpc.ApplyAdd(station, 1L, "RawMeat", false, 5f, (_, _) => throw new InvalidOperationException()));
    }

    [Fact]
    public void DishDiscoveryCountsOnlyTheFirstTimeAndReadsTheLegacyList()
    {
        var player = Make<Player>("Player");
        player.m_customData[Keys.LegacyMadeDishes] = "CookedMeat";

        // The list under the legacy key counts as already made, and the merged list is written
        // under the current key.
        Assert.False(DishDiscovery.TryRecord(player, "CookedMeat"));
        Assert.True(DishDiscovery.TryRecord(player, "QueensJam"));
        Assert.False(DishDiscovery.TryRecord(player, "QueensJam"));
        Assert.False(DishDiscovery.TryRecord(player, ""));
        Assert.Equal("CookedMeat,QueensJam", player.m_customData[Keys.MadeDishes]);
        Assert.Equal(2, DishDiscovery.Count(player));
    }
}
