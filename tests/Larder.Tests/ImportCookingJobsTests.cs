/*
 * Covers the config import from a FeastMaster file and the cooking jobs: station adds held in
 * escrow, skill-scaled cooking and fermenting, ingredient saving and extra food, and starred
 * ingredients. Imports are driven by turning the Preview and Apply settings on; results are read
 * back from the import report, and an applied import leaves a backup file beside the Larder
 * config. An add to a station owned by another peer is kept in the player's custom data under
 * larder.stationEscrow.v1 until the station takes it or rejects it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Xunit;
using ZalraRia.Cyribex.Crucible;

public class ImportCookingJobsTests : SandboxTest
{
    static readonly Dictionary<string, string> NoChoices = new();
    /// <summary>
    /// The FeastMaster file the import reads, written by WriteSource.
    /// </summary>
    string Source => Path.Combine(Folder, "com.FeastMaster.cfg");
    string Report => File.ReadAllText(Path.Combine(Folder, "Cyribex", "larder", "import-report.txt"));
    string[] Backups => Directory.GetFiles(Folder, "com.cyribex.larder.cfg.*.bak");
    /// <summary>
    /// Throws KeyNotFoundException for a missing entry so a renamed key fails the test instead of
    /// reading a default.
    /// </summary>
    T Setting<T>(string section, string key) => World.Larder.Config.TryGetEntry(section, key, out ConfigEntry<T> entry) ? entry.Value : throw new KeyNotFoundException(key);
    int Count(string item) => World.Player.GetInventory().CountItems("$item_" + item.ToLowerInvariant());
    /// <summary>
    /// Returns the item name in a station slot; an empty slot reads as an empty string in these
    /// tests.
    /// </summary>
    string Slot(int slot) { World.Station.GetSlot(slot, out var name, out _, out _, out _); return name; }

    void WriteSource(params string[] lines)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllLines(Source, lines);
    }

    [Fact]
    public void PreviewThenApplyOfAFeastMasterFileWritesTheValuesAndABackup()
    {
        WriteSource("[4. Stamina Costs]", "Run Cost = 0.5", "[2. Stamina Regeneration]", "Regen Per 10 Extra Stamina = 5");
        Set("Import", "Preview FeastMaster", true);
        // Preview writes the mapping line to the report but changes no value and writes no backup.
        Assert.Contains("FeastMaster.4. Stamina Costs.Run Cost → 5 - Exertion.Run Cost = 0.5", Report);
        Assert.Equal(1f, Setting<float>("5 - Exertion", "Run Cost"));
        Assert.Empty(Backups);

        Set("Import", "Apply FeastMaster", true);
        // Apply writes both values, maps Regen Per 10 Extra Stamina 5 to 0.5 per point (5 / 10),
        // turns the Apply switch back off and leaves one backup.
        Assert.Contains("Applied 2; target backup: True", Report);
        Assert.Equal(0.5f, Setting<float>("5 - Exertion", "Run Cost"));
        Assert.Equal(0.5f, Setting<float>("4 - Recovery", "Regen Per Extra Stamina Point"));
        Assert.False(Setting<bool>("Import", "Apply FeastMaster"));
        Assert.Single(Backups);
    }

    [Fact]
    public void ImportRefusesAMissingSourceAPreviewWithErrorsDriftAndNoBackup()
    {
        Set("Import", "Preview GrindstoneSkills", true);
        // Without a source file the report records the FileNotFoundException.
        Assert.Contains("Import stopped: FileNotFoundException", Report);

        var offered = CyribexConversion.Registered.Single(r => r.Id == "larder.feastmaster");
        // The conversion is available only once its source file exists.
        Assert.False(offered.IsAvailable());
        WriteSource("[4. Stamina Costs]", "Run Cost = 0.5");
        Assert.True(offered.IsAvailable());
        var preview = offered.Preview();
        // Apply with its last argument false is refused, and a setting changed after the preview
        // makes the preview stale, so Apply asks for a new one.
        Assert.Throws<InvalidOperationException>(() => offered.Apply(preview, NoChoices, false));
        Set("5 - Exertion", "Jump Cost", 2f);
        Assert.Contains("preview again", Assert.Throws<InvalidOperationException>(() => offered.Apply(preview, NoChoices, true)).Message);

        WriteSource("[4. Stamina Costs]", "Run Cost = fast");
        var broken = offered.Preview();
        // An unparsable value fails the whole apply, so Run Cost stays 1 and no backup is written.
        Assert.Throws<ArgumentException>(() => offered.Apply(broken, NoChoices, true));
        Assert.Equal(1f, Setting<float>("5 - Exertion", "Run Cost"));
        Assert.Empty(Backups);
    }

    [Fact]
    public void RawFoodHeldInEscrowCooksFasterAndTakingTheDishOffGivesScaledExperience()
    {
        var cook = World.Player;
        cook.m_skills.m_levels[Skills.SkillType.Cooking] = 50;
        var zdo = World.Station.m_nview.GetZDO();
        // Another peer owns the station: the add waits in escrow for its receipt.
        zdo.SetOwner(999);
        // The interaction takes one raw meat (3 to 2) but leaves the slot empty and records the
        // escrow.
        Assert.True(World.Station.OnInteract(cook, false, false));
        Assert.Equal(2, Count("RawMeat"));
        Assert.Equal("", Slot(0));
        Assert.Contains("larder.stationEscrow.v1", cook.m_customData.Keys);

        // Once the station is owned locally, the escrowed meat reaches slot 0 within 25 frames and
        // the record is removed.
        zdo.SetOwner(ZNet.GetUID());
        World.Frames(25);
        Assert.Equal("RawMeat", Slot(0));
        Assert.DoesNotContain("larder.stationEscrow.v1", cook.m_customData.Keys);

        // Level 50 cooks 25% faster: the 25 s dish is done after 20 s.
        World.Frames(205);
        Assert.Equal("CookedMeat", Slot(0));
        // Taking the finished dish brings cooked meat to 6.
        Assert.True(World.Station.OnInteract(cook, false, false));
        Assert.Equal(6, Count("CookedMeat"));
        // 1 × tier 70/30 × first-time discovery 3.
        Assert.Equal(57f, cook.GetSkillLevel(Skills.SkillType.Cooking), 3);
    }

    [Fact]
    public void AnAddHeldOverARestartIsReturnedWhenTheStationRejectsIt()
    {
        World.Station.m_nview.GetZDO().SetOwner(999);
        Assert.True(World.Station.OnInteract(World.Player, false, false));
        // The escrow goes with the saved character into the next session, where the station is full.
        var saved = World.Game.m_playerProfile.m_savedPlayerData;
        World.Dispose();

        var again = Start();
        // All three slots hold finished dishes, so the station rejects the escrowed add and the
        // raw meat comes back (2 to 3) with the record removed.
        for (int i = 0; i < 3; i++) again.Station.SetSlot(i, "CookedMeat", 0f, CookingStation.Status.Done, false);
        again.Game.m_playerProfile.m_savedPlayerData = saved;
        again.Game.m_playerProfile.LoadPlayerData(again.Player);
        Assert.Equal(2, Count("RawMeat"));
        Assert.Contains("larder.stationEscrow.v1", again.Player.m_customData.Keys);
        again.Frames(25);
        Assert.Equal(3, Count("RawMeat"));
        Assert.DoesNotContain("larder.stationEscrow.v1", again.Player.m_customData.Keys);
    }

    [Fact]
    public void AFermenterKeepsItsFillersLevelForSpeedHoverAndTimer()
    {
        var cook = World.Player;
        cook.m_skills.m_levels[Skills.SkillType.Cooking] = 100;
        cook.GetInventory().AddItem(World.Items.GetItemPrefab("MeadBaseTasty"), 1);
        Assert.True(World.Fermenter.AddItem(cook, cook.GetInventory().GetItem("$item_meadbasetasty")));
        // Dropping the level after adding shows that speed comes from the filler's level 100, not
        // the current one.
        cook.m_skills.m_levels[Skills.SkillType.Cooking] = 0;
        Set("6 - Kitchen", "Fermenter Timer", true);
        // A fresh Localization instance lets GetHoverText build its text; Dispose clears it again.
        Localization.instance = new Localization();
        World.Frames(99);
        // 10 s at level 100 ferment as 15; (2400 - 15) / 1.5 s are left.
        Assert.Equal(15, World.Fermenter.GetFermentationTime(), 3);
        var hover = World.Fermenter.GetHoverText();
        Assert.Contains("Cooking: 50% faster fermenting", hover);
        Assert.Contains("Ready in 26:30", hover);
    }

    [Fact]
    public void CraftingAtAKitchenSavesIngredientsAndGivesExtraFood()
    {
        var cook = World.Player;
        cook.m_skills.m_levels[Skills.SkillType.Cooking] = 100;
        Set("7 - Cooking", "Ingredient Save Chance", 100f);
        Set("7 - Cooking", "Extra Food Chance", 100f);
        Set("7 - Cooking", "Extra Food Amount", 2);
        var honey = World.Items.GetItemPrefab("Honey");
        // A cauldron becomes the current station, and the recipe turns 2 honey into CookedMeat
        // there; Awake reloads the item database so the added recipe is known.
        cook.m_currentStation = World.Piece("piece_cauldron").AddComponent<CraftingStation>();
        var recipe = new Recipe { m_item = World.Items.GetItemPrefab("CookedMeat").GetComponent<ItemDrop>(), m_craftingStation = cook.m_currentStation };
        recipe.m_resources = new[] { new Piece.Requirement { m_resItem = honey.GetComponent<ItemDrop>(), m_amount = 2 } };
        World.Items.m_recipes.Add(recipe);
        World.Items.Awake();
        var gui = World.World.AddComponent<InventoryGui>();
        gui.m_craftRecipe = recipe;
        cook.GetInventory().AddItem(honey, 10);

        gui.DoCrafting(cook);
        // Honey: 10 less the 2 used leaves 8 in the bag, and the 100% save chance returns the 2 as
        // a dropped stack in the world; the craft bonus chance stays 0.
        Assert.Equal(8, Count("CookedMeat"));
        Assert.Equal(8, Count("Honey"));
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ItemDrop>(), drop => drop.m_itemData.m_shared.m_name == "$item_honey" && drop.m_itemData.m_stack == 2);
        Assert.Equal(0f, gui.m_craftBonusChance);
    }

    [Fact]
    public void StarredIngredientsCountForARecipeAndTheSkillPageAndIconShowOnlyWhileCookingIsActive()
    {
        var honey = World.Items.GetItemPrefab("Honey");
        honey.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = 3;
        var recipe = new Recipe { m_resources = new[] { new Piece.Requirement { m_resItem = honey.GetComponent<ItemDrop>(), m_amount = 2 } } };
        var starred = honey.GetComponent<ItemDrop>().m_itemData.Clone();
        starred.m_quality = 2; starred.m_stack = 2;
        World.Player.GetInventory().AddItem(starred);
        // A quality-2 honey stack of 2 meets the requirement for 2 honey, even though this
        // CountItems query counts none of it.
        Assert.True(World.Player.HaveRequirementItems(recipe, false, 1, 1));
        Assert.Equal(0, World.Player.GetInventory().CountItems("$item_honey", 1, true));
        Assert.NotEmpty(CyribexSkills.PageLines(World.Player, Skills.SkillType.Cooking, 50));
        Assert.NotNull(CyribexSkills.Icon(Skills.SkillType.Cooking));

        World.Dispose();
        // Restarting with com.GrindstoneSkills leaves the Cooking skill with no page lines and no
        // icon.
        Start("com.GrindstoneSkills");
        Assert.Empty(CyribexSkills.PageLines(World.Player, Skills.SkillType.Cooking, 50));
        Assert.Null(CyribexSkills.Icon(Skills.SkillType.Cooking));
    }

    public override void Dispose()
    {
        // Clears the Localization instance set by the fermenter test before the base Dispose runs.
        Localization.instance = null;
        base.Dispose();
    }
}
