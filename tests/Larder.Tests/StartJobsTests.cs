/*
 * Starts the plug-in in a sandbox and checks what its start and shutdown leave behind: log lines,
 * patched methods listed by the sandbox, capabilities resolved by name, config values and HUD
 * layout. Restart disposes the world and starts a new one in the same folder with other plug-ins
 * marked as loaded, which is how the tests show modules stepping aside. The capability members
 * resolve their delegates on every call, so they read the running plug-in's state after a Set or a
 * Restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using LarderPlugin = ZalraRia.Larder.Runtime.Plugin;

public class StartJobsTests : SandboxTest
{
    IReadOnlyList<string> Diagnostics => World.Capability<Func<IReadOnlyList<string>>>("cyribex.diagnostics." + LarderPlugin.Guid)();
    Tuple<float, bool> KitchenUses(string prefab) => World.Capability<Func<string, Tuple<float, bool>>>("cyribex.larder.kitchen_uses")(prefab);
    int SlotCount() => World.Capability<Func<int>>("cyribex.larder.foodslots.count")();
    Tuple<int, float> HudSlots() => World.Capability<Func<Tuple<int, float>>>("cyribex.larder.hud.foodslots")();

    /// <summary>The loader's next run in the same config folder, with these plug-ins loaded too.</summary>
    void Restart(params string[] loaded)
    {
        World.Dispose();
        Start(loaded);
        World.Frames(1);
    }

    /// <summary>The game's HUD: three food slots 40 apart downwards from y 100, each 32 high.</summary>
    void Hud()
    {
        var hud = World.Piece("Hud").AddComponent<Hud>();
        var slots = Enumerable.Range(0, 3).Select(slot =>
        {
            var root = new GameObject("food" + slot).AddComponent<RectTransform>();
            root.SetParent(hud.transform);
            root.position = new Vector3(0, 100 - 40 * slot, 0);
            root.sizeDelta = new Vector2(32, 32);
            // Each part is a child object named after its component type, so every slot gets an
            // icon image, a bar image and a time text.
            T Part<T>() where T : Component { var part = new GameObject(typeof(T).Name); part.transform.SetParent(root); return part.AddComponent<T>(); }
            return (icon: Part<Image>(), bar: Part<Image>(), time: Part<TMP_Text>());
        }).ToArray();
        hud.m_foodIcons = slots.Select(s => s.icon).ToArray();
        hud.m_foodBars = slots.Select(s => s.bar).ToArray();
        hud.m_foodTime = slots.Select(s => s.time).ToArray();
    }

    [Fact]
    public void StartRegistersAndOnDestroyTakesEverythingOff()
    {
        World.Frames(5);
        Assert.Contains(World.Log, line => line.Contains("Larder registered"));
        Assert.NotNull(World.Capability<Func<int>>("cyribex.larder.foodslots.count"));
        Assert.Contains("Player.OnSpawned", Sandbox.LarderPatches());
        // Disposing the world must remove every patch and the capability, leaving nothing
        // registered.
        World.Dispose();
        Assert.Empty(Sandbox.LarderPatches());
        Assert.Null(World.Capability<Func<int>>("cyribex.larder.foodslots.count"));
    }

    [Fact]
    public void WithoutTheFrameworkTheStartIsRejectedAndNothingStays()
    {
        // No sandbox world runs here, so the plug-in goes on a bare object and its Start and
        // Update messages are sent by hand. Log output is captured through the log source event.
        var log = new List<string>();
        Action<string, LogLevel, string> logged = (_, _, message) => log.Add(message);
        ManualLogSource.Logged += logged;
        Paths.ConfigPath = Folder;
        var loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<LarderPlugin>();
        loader.SendMessage("Start");
        loader.SendMessage("Update");
        ManualLogSource.Logged -= logged;
        Assert.Contains(log, line => line.StartsWith("Larder initialization rejected"));
        Assert.Empty(Sandbox.LarderPatches());
        // The capability must not resolve even at version 1.0, which shows the rejected start
        // registered nothing.
        Assert.False(ZalraRia.Cyribex.Crucible.Plugin.Services.Capabilities.TryResolve("cyribex.larder.foodslots.count", new Version(1, 0), out Func<int> _));
        UnityEngine.Object.Destroy(loader);
    }

    [Fact]
    public void LoadedSourcesTakeTheirModulesAside()
    {
        Set("5 - Exertion", "Run Cost", 0.5f);
        Set("4 - Recovery", "Rest Delay", 5f);
        Assert.Equal(5f, World.Player.m_restDelay);
        // With one other plug-in loaded, the rest delay reads 20 instead of the configured 5, yet
        // the exertion patch on Player.CheckRun stays.
        Restart("milkyteam.openkeep");
        Assert.Equal(20f, World.Player.m_restDelay);
        Assert.Contains("Player.CheckRun", Sandbox.LarderPatches());
        // With two other plug-ins loaded, the native run cost reads 1 instead of 0.5 while the
        // stored rest delay entry keeps 5. The exertion, environment status and fermenter patches
        // are all gone, and the first two diagnostic lines name which group yields to which
        // plug-in.
        Restart("com.FeastMaster", "com.GrindstoneSkills");
        Assert.Equal(1f, NativeFeastMaster.Value(Settings.RunCost));
        Assert.Equal(5f, World.Larder.Config["4 - Recovery", "Rest Delay"].BoxedValue);
        Assert.DoesNotContain(Sandbox.LarderPatches(), method => method is "Player.CheckRun" or "Player.UpdateEnvStatusEffects" || method.StartsWith("Fermenter."));
        Assert.Equal(new[] { "food/eating/recovery/exertion/kitchen: steps aside for FeastMaster", "Cooking: steps aside for GrindstoneSkills" }, Diagnostics.Take(2));
    }

    [Fact]
    public void DiagnosticsDescribeModulesRestedDelayCheatGateAndPatches()
    {
        Set("4 - Recovery", "Rest Delay", 5f);
        var lines = Diagnostics;
        // The lines come in a fixed order: module status, cooking status, rested delay mode, cheat
        // gate, then the native patch groups.
        Assert.Equal(new[] { "food/eating/recovery/exertion/kitchen: active", "Cooking: active", "Rested delay: custom delay" }, lines.Take(3));
        Assert.StartsWith("cheat gate: allowed", lines[3]);
        Assert.Matches("^native patch groups: .*Player.UpdateEnvStatusEffects", lines[4]);
    }

    [Fact]
    public void KitchenUsesNameTheBestDishWhileCookingIsActive()
    {
        // Each result pairs a number with a flag, and only a cookable item sets the flag. Once
        // cooking steps aside after the restart, even raw meat returns zero and false.
        Assert.Equal(Tuple.Create(70f, true), KitchenUses("RawMeat"));
        Assert.Equal(Tuple.Create(0f, false), KitchenUses("Honey"));
        Restart("com.GrindstoneSkills");
        Assert.Equal(Tuple.Create(0f, false), KitchenUses("RawMeat"));
    }

    [Fact]
    public void FoodSlotCapabilitiesFollowTheHudAndTheCount()
    {
        Hud();
        World.Frames(1);
        Assert.Equal(3, SlotCount());
        // The float matches the bottom edge of the lowest slot: three slots end at 20 - 16 = 4,
        // and five slots continue the 40 spacing down to -60 - 16 = -76. After the restart the
        // count reads -1.
        Assert.Equal(Tuple.Create(3, 4f), HudSlots());
        Set("3 - Eating", "Food Slots", 5);
        Assert.Equal(5, SlotCount());
        Assert.Equal(Tuple.Create(5, -76f), HudSlots());
        Restart("com.FeastMaster");
        Assert.Equal(-1, SlotCount());
    }

    [Fact]
    public void AHeadlessServerKeepsTheWorldRulesWithoutHudObjects()
    {
        // Batch mode stands for a server with no display; the finally block restores it so later
        // tests see a normal client.
        Application.isBatchMode = true;
        try
        {
            Hud();
            Set("3 - Eating", "Food Slots", 5);
            Assert.Contains(World.Log, line => line.Contains("Larder registered headless"));
            Assert.Equal(5, SlotCount());
            // The HUD capability reports zero slots and zero offset although a HUD exists, and
            // hover text patches are left out. The slot count and the eating patch still follow
            // the rules.
            Assert.Equal(Tuple.Create(0, 0f), HudSlots());
            Assert.DoesNotContain(Sandbox.LarderPatches(), method => method.EndsWith("GetHoverText"));
            Assert.Contains("Player.EatFood", Sandbox.LarderPatches());
        }
        finally { Application.isBatchMode = false; }
    }

    [Fact]
    public void TheEnglishCatalogueServesEveryTextAndOtherLanguagesFallBackToIt()
    {
        World.Frames(1);
        // After one frame, the fermenter's hover text includes a cooking perk line.
        Assert.Contains("\nCooking: 0% faster fermenting", World.Fermenter.GetHoverText());
        using var stream = typeof(LarderPlugin).Assembly.GetManifestResourceStream("Larder.localization.English.json");
        var english = new ProductTranslations("larder", new Dictionary<string, string> { ["English"] = new StreamReader(stream).ReadToEnd() });
        // Each key is formatted with one text and two numbers. The result must be non-empty and
        // contain no braces, so every placeholder was filled; a null result becomes an empty
        // string and fails.
        foreach (var key in new[] { "import_review", "crafting_perks", "cooking_perks", "fermenting_perks", "fermenter_remaining", "made_dishes", "food_vigor", "food_eitr_vigor" })
            Assert.DoesNotMatch("^$|[{}]", english.Format(key, "Polish", 1f, 2f) ?? "");
        // Gathers every float entry that carries a presentation tag.
        var presented = World.Larder.Config.Keys.Select(key => World.Larder.Config[key]).OfType<ConfigEntry<float>>()
            .Select(entry => (entry, presentation: entry.Description.Tags.OfType<ConfigPresentation<float>>().SingleOrDefault()))
            .Where(pair => pair.presentation != null).ToList();
        Assert.Contains(presented, pair => pair.entry.Definition.Section == "Mead: MeadTasty");
        foreach (var (entry, presentation) in presented)
        {
            // English resolves to null, while German falls back to texts built from the entry: the
            // key split before each capital, the section as heading, and a help text containing
            // the section name.
            Assert.Null(presentation.Resolve(entry, "English"));
            var text = presentation.Resolve(entry, "German");
            Assert.Equal(Regex.Replace(entry.Definition.Key, "(?<=[a-z])(?=[A-Z])", " "), text.Label);
            Assert.Equal(entry.Definition.Section, text.Heading);
            // "Food: " and "Mead: " are both six characters long, so cutting that length strips
            // either prefix.
            Assert.Contains(entry.Definition.Section.Substring("Food: ".Length), text.Help);
        }
    }
}
