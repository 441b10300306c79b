/*
 * Calls the FeastMaster rule helpers directly on a bare player, without the sandbox world: cost
 * scaling and restoring, the out-of-combat factor, the skill discount, free sneaking, jump cost
 * and cook-time overrides. Each test instance initializes NativeFeastMaster with its own temporary
 * config file and a module predicate backed by the active set, so adding or removing names from
 * that set turns modules on and off mid-test. Patched game methods see changed settings only after
 * NativeFeastMaster.Tick, which is why tests call it before driving the player. Dispose shuts the
 * runtime down, destroys every object made through Make and deletes the config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using Xunit;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using Object = UnityEngine.Object;

namespace Larder.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which keeps these tests from initializing
/// the static NativeFeastMaster at the same time as other runtime tests.
/// </summary>
[Collection("Larder runtime")]
public class FeastMasterExertionTests : IDisposable
{
    /// <summary>
    /// Its Contains method is the module predicate given to Initialize, so this set decides which
    /// modules count as active.
    /// </summary>
    private readonly HashSet<string> active = new() { "Exertion", "Kitchen" };
    private readonly List<GameObject> made = new();
    /// <summary>
    /// A fresh GUID per instance keeps each test's config file separate.
    /// </summary>
    private readonly string path = Path.Combine(Path.GetTempPath(), "larder-exertion-" + Guid.NewGuid().ToString("N") + ".cfg");
    private readonly Player player;

    public FeastMasterExertionTests()
    {
        NativeFeastMaster.Initialize(new ConfigFile(path, false), CyribexLog.For(new ManualLogSource("test"), "test"), active.Contains);
        player = Make("Player").AddComponent<Player>();
    }

    public void Dispose()
    {
        NativeFeastMaster.Shutdown();
        foreach (var go in made)
            Object.Destroy(go);
        File.Delete(path);
    }

    /// <summary>
    /// Every object made here is recorded so Dispose can destroy it.
    /// </summary>
    private GameObject Make(string name)
    {
        var go = new GameObject(name);
        made.Add(go);
        return go;
    }

    private Character Enemy(float distance)
    {
        var enemy = Make("Greyling").AddComponent<Character>();
        enemy.transform.position = new Vector3(distance, 0f, 0f);
        return enemy;
    }

    [Fact]
    public void ScaleKeepsOriginalsAndOnlyASetStateRestores()
    {
        float a = 10f, b = 4f;
        // Scale returns the originals; 10 and 4 scaled by 0.5 become 5 and 2, and Restore with
        // that saved state puts them back.
        var saved = CostRules.Scale(ref a, ref b, 0.5f);
        Assert.Equal((5f, 2f), (a, b));
        CostRules.Restore(ref a, ref b, saved);
        Assert.Equal((10f, 4f), (a, b));

        saved = CostRules.Scale(ref a, 0f);
        Assert.Equal(0f, a);
        // Restoring from a default state leaves the value at 0; only the state returned by Scale
        // brings back 10.
        CostRules.Restore(ref a, default);
        Assert.Equal(0f, a);
        CostRules.Restore(ref a, saved);
        Assert.Equal(10f, a);
    }

    [Fact]
    public void OutOfCombatFactorAppliesOnlyWithoutALivingEnemyInRange()
    {
        // The 0.5 factor applies with no enemy, with one beyond CombatRange, with a dead one or
        // with one in the Players faction; only a living enemy of another faction at 10 units
        // makes it 1.
        Assert.Equal(0.5f, CostRules.OutOfCombatFactor(player, 0.5f));
        Enemy(CostRules.CombatRange + 10f);
        Assert.Equal(0.5f, CostRules.OutOfCombatFactor(player, 0.5f));
        var near = Enemy(10f);
        Assert.Equal(1f, CostRules.OutOfCombatFactor(player, 0.5f));
        near.m_health = 0f;
        Assert.Equal(0.5f, CostRules.OutOfCombatFactor(player, 0.5f));
        near.m_health = 100f;
        near.m_faction = Character.Faction.Players;
        Assert.Equal(0.5f, CostRules.OutOfCombatFactor(player, 0.5f));
    }

    [Fact]
    public void SkillDiscountIsAPercentAtSkill100AndNeedsExertion()
    {
        player.m_skills.m_levels[Skills.SkillType.Jump] = 50f;
        // The discount defaults to 0, giving 1; a 50% discount at skill 100 gives 25% at level 50,
        // so 0.75; Dodge stays at level 0 and gives 1; without the Exertion module the factor is
        // always 1 here.
        Assert.Equal(1f, CostRules.SkillDiscountFactor(player, Skills.SkillType.Jump));
        Settings.SkillDiscount.Value = 50f;
        Assert.Equal(0.75f, CostRules.SkillDiscountFactor(player, Skills.SkillType.Jump));
        Assert.Equal(1f, CostRules.SkillDiscountFactor(player, Skills.SkillType.Dodge));
        active.Remove("Exertion");
        Assert.Equal(1f, CostRules.SkillDiscountFactor(player, Skills.SkillType.Jump));
    }

    [Fact]
    public void FreeSneakingNeedsTheSettingAndNoEnemyNear()
    {
        player.m_stamina = 50f;
        Assert.False(CostRules.SneakingIsFree(player));
        Settings.FreeSneakingWithoutEnemies.Value = true;
        Assert.True(CostRules.SneakingIsFree(player));

        // Tick applies the setting before OnSneaking, so one second of sneaking leaves stamina at
        // 50.
        NativeFeastMaster.Tick();
        player.OnSneaking(1f);
        Assert.Equal(50f, player.m_stamina);

        Enemy(5f);
        Assert.False(CostRules.SneakingIsFree(player));
        // With an enemy at 5 units the full sneak drain for that second is charged.
        player.OnSneaking(1f);
        Assert.Equal(50f - player.m_sneakStaminaDrain, player.m_stamina);
    }

    [Fact]
    public void JumpCostFactorsMultiplyOutOfCombat()
    {
        player.m_stamina = 50f;
        Settings.JumpCost.Value = 0.5f;
        Settings.OutOfCombatJumpCost.Value = 0.5f;
        NativeFeastMaster.Tick();
        player.Jump();
        // Jump Cost 0.5 and Out Of Combat Jump Cost 0.5 multiply to 0.25 of the usage, and the
        // usage field itself stays at 10.
        Assert.Equal(50f - player.m_jumpStaminaUsage * 0.25f, player.m_stamina);
        Assert.Equal(10f, player.m_jumpStaminaUsage);
    }

    [Fact]
    public void CookTimesFollowTheStationEntryMultiplierAndInstantKitchen()
    {
        active.Add("Cheats");
        var net = Make("net").AddComponent<ZNet>();
        var raw = Make("RawMeat").AddComponent<ItemDrop>();
        var cooked = Make("CookedMeat").AddComponent<ItemDrop>();
        var prefab = Make("piece_cookingstation");
        prefab.AddComponent<ZNetView>();
        var station = prefab.AddComponent<CookingStation>();
        var conversion = new CookingStation.ItemConversion { m_from = raw, m_to = cooked, m_cookTime = 25f };
        station.m_conversion.Add(conversion);
        var scene = Make("scene").AddComponent<ZNetScene>();
        scene.m_prefabs.Add(prefab);

        // The scene postfix records an entry per station prefab keyed by the stable hash of its
        // name, starting at the conversion's 25 s, so nothing counts as changed yet; the oven is
        // not in the scene and gets no entry.
        ScenePrefabs.Postfix(scene);
        Assert.False(CookTimes.AnyChanged());
        Assert.True(CookTimes.TryGet("piece_cookingstation".GetStableHashCode(), out var recipes));
        Assert.Equal(25f, recipes[raw].Value);
        Assert.False(CookTimes.TryGet("piece_oven".GetStableHashCode(), out _));

        // Entry 30 × multiplier 0.5 gives 15 s, so advancing network time by 16 s finishes the
        // meat, while the conversion's own field still reads 25.
        recipes[raw].Value = 30f;
        Settings.CookTimeMultiplier.Value = 0.5f;
        Assert.True(CookTimes.AnyChanged());
        NativeFeastMaster.Tick();
        station.SetSlot(0, "RawMeat", 0f, CookingStation.Status.NotDone, false);
        station.UpdateCooking();
        net.m_netTime += 16;
        station.UpdateCooking();
        station.GetSlot(0, out var name, out _, out var status, out _);
        Assert.Equal(("CookedMeat", CookingStation.Status.Done), (name, status));
        Assert.Equal(25f, conversion.m_cookTime);

        NativeFeastMaster.InstantKitchenSetting.Value = true;
        // Swap zeroes the cook time and turns overcooking off while Instant Kitchen is on,
        // returning the old state; Restore writes 25 and the overcook flag back.
        var saved = CookingRules.Swap(station);
        Assert.Equal(0f, conversion.m_cookTime);
        Assert.False(station.m_canOvercookItems);
        CookingRules.Restore(station, saved);
        Assert.Equal(25f, conversion.m_cookTime);
        Assert.True(station.m_canOvercookItems);
    }
}
