/*
 * Checks two parts of the FeastMaster runtime: Customized, which reports whether settings differ
 * from their defaults once inactive modules are taken into account, and the switch that adds or
 * removes the EatAgainPatch prefix on Player.Food.CanEatAgain as settings and modules change. Only
 * the Eating module starts active, and each test gets its own temporary config that Dispose
 * deletes after shutting the runtime down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Xunit;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;

namespace Larder.Tests;

[Collection("Larder runtime")]
public class FeastMasterRulesTests : IDisposable
{
    /// <summary>
    /// The Harmony owner id that Installed filters prefixes by.
    /// </summary>
    private const string Owner = "com.cyribex.larder.feastmaster";
    private readonly HashSet<string> active = new() { "Eating" };
    private readonly string path = Path.Combine(Path.GetTempPath(), "larder-feast-" + Guid.NewGuid().ToString("N") + ".cfg");

    public FeastMasterRulesTests() =>
        NativeFeastMaster.Initialize(new ConfigFile(path, false), CyribexLog.For(new ManualLogSource("test"), "test"), active.Contains);

    public void Dispose()
    {
        NativeFeastMaster.Shutdown();
        File.Delete(path);
    }

    [Fact]
    public void CustomizedComparesEffectiveValuesWithDefaults()
    {
        Assert.False(Customized.Any(Settings.FoodSlots, Settings.EatAgainThreshold, Settings.FoodTimersMode));
        Settings.FoodTimersMode.Value = FoodTimers.Always;
        Assert.True(Customized.Any(Settings.FoodSlots, Settings.FoodTimersMode));
        Settings.FoodTimersMode.Value = FoodTimers.Vanilla;
        // Setting the mode back to Vanilla counts as not customized, so effective values are
        // compared with defaults rather than whether a value was written.
        Assert.False(Customized.Any(Settings.FoodTimersMode));
    }

    [Fact]
    public void CustomizedReadsAnInactiveModuleAsDefault()
    {
        Settings.RunCost.Value = 0.5f;
        // Run Cost belongs to the Exertion module; while that module is inactive its value reads
        // as the default.
        Assert.False(Customized.Any(Settings.RunCost));
        active.Add("Exertion");
        Assert.True(Customized.Any(Settings.RunCost));
    }

    [Fact]
    public void PatchSwitchFollowsModuleAndPrepare()
    {
        MethodInfo canEatAgain = AccessTools.Method(typeof(Player.Food), nameof(Player.Food.CanEatAgain));
        // A food at 80 of 100 burn time, so the test can see whether the prefix changes the result
        // of CanEatAgain.
        var food = new Player.Food { m_item = new ItemDrop.ItemData(), m_time = 80f };
        food.m_item.m_shared.m_foodBurnTime = 100f;
        var foreign = new Harmony("test.foreign");
        // A postfix under another Harmony id lets the test check that removing the prefix leaves
        // other owners' patches in place.
        foreign.Patch(canEatAgain, postfix: new HarmonyMethod(typeof(FeastMasterRulesTests), nameof(Untouched)));
        try
        {
            // With the default threshold no prefix is installed; 0.9 installs it, removing Eating
            // takes it off, adding Eating back reinstalls it and 0.5 removes it again, each only
            // after a Tick.
            NativeFeastMaster.Tick();
            Assert.False(Installed(canEatAgain));
            Settings.EatAgainThreshold.Value = 0.9f;
            NativeFeastMaster.Tick();
            Assert.True(Installed(canEatAgain));
            Assert.True(food.CanEatAgain());

            active.Remove("Eating");
            NativeFeastMaster.Tick();
            Assert.False(Installed(canEatAgain));
            Assert.False(food.CanEatAgain());
            Assert.Contains(Harmony.GetPatchInfo(canEatAgain).Postfixes, p => p.owner == "test.foreign");

            active.Add("Eating");
            NativeFeastMaster.Tick();
            Assert.True(Installed(canEatAgain));
            Settings.EatAgainThreshold.Value = 0.5f;
            NativeFeastMaster.Tick();
            Assert.False(Installed(canEatAgain));
        }
        finally
        {
            // The foreign postfix is removed even when an assertion fails, so later tests see the
            // method without it.
            foreign.UnpatchSelf();
        }
    }

    internal static void Untouched() { }

    /// <summary>
    /// True only for a prefix owned by Owner whose method is declared on EatAgainPatch; missing
    /// patch info gives null, which the comparison with true turns into false.
    /// </summary>
    private static bool Installed(MethodBase method) =>
        Harmony.GetPatchInfo(method)?.Prefixes.Any(p => p.owner == Owner && p.PatchMethod.DeclaringType == typeof(EatAgainPatch)) == true;
}
