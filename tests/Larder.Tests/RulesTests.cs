/*
 * Checks the pure rule classes behind the plug-in's features without a game world. These cover
 * top-up permission, the automatic eating choice, ignored creature lists, stamina regeneration
 * blocks, recipe quality counting, station add receipts, fermenter countdown text and setting
 * localization keys. Every case passes plain values in and compares the return value, so each row
 * records one input combination and its expected answer.
 */
using System.Collections.Generic;
using Xunit;
using ZalraRia.Larder.Cooking;
using ZalraRia.Larder.Eating;
using ZalraRia.Larder.Exertion;
using ZalraRia.Larder.Foods;

namespace Larder.Tests;

public class EatingRulesTests
{
    /// <summary>
    /// Spawned and Retrieved top-ups both follow the spawn switch, while Auto follows only the
    /// automatic switch; the other switch never matters.
    /// </summary>
    [Theory]
    [InlineData(FoodTopUpReason.Spawned, true, false, true)]
    [InlineData(FoodTopUpReason.Spawned, false, true, false)]
    [InlineData(FoodTopUpReason.Retrieved, true, false, true)]
    [InlineData(FoodTopUpReason.Retrieved, false, true, false)]
    [InlineData(FoodTopUpReason.Auto, false, true, true)]
    [InlineData(FoodTopUpReason.Auto, true, false, false)]
    public void TopUpNeedsTheSwitchOfItsReason(FoodTopUpReason reason, bool onSpawn, bool auto, bool allowed) =>
        Assert.Equal(allowed, FoodTopUpRules.Allowed(reason, onSpawn, auto));

    [Fact]
    public void AutoEatPrefersPrimaryCells()
    {
        // The flag marks a primary cell and the number is the index returned. Index 0 is the first
        // bread, but 3 wins because it is the first primary bread.
        var candidates = new List<AutoEatCandidate> {
            new("$item_bread", false, 0), new("$item_honey", true, 1),
            new("$item_bread", false, 2), new("$item_bread", true, 3), new("$item_bread", true, 4) };
        Assert.Equal(3, AutoEat.Select("$item_bread", candidates));
    }

    [Fact]
    public void AutoEatFallsBackToTheFirstMatchElsewhere()
    {
        // With no primary bread, the first bread at any position, index 1, is chosen; the
        // null-named primary cell is passed over.
        var candidates = new List<AutoEatCandidate> {
            new(null, true, 0), new("$item_bread", false, 1), new("$item_bread", false, 2) };
        Assert.Equal(1, AutoEat.Select("$item_bread", candidates));
    }

    [Fact]
    public void AutoEatSkipsNullNamesAndReturnsMinusOneWithoutMatch()
    {
        var candidates = new List<AutoEatCandidate> { new(null, true, 0), new("$item_honey", true, 1) };
        Assert.Equal(-1, AutoEat.Select("$item_bread", candidates));
        // A null wanted name matches nothing, not even the null-named candidate.
        Assert.Equal(-1, AutoEat.Select(null, candidates));
    }
}

public class ExertionRulesTests
{
    /// <summary>
    /// The list is comma separated, trimmed and case-insensitive, and may match either the prefab
    /// or the hover name. Names keep their inner spaces, so "Greydwarf Brute" matches only the
    /// hover text. Whole names are needed: "Troll" ignores neither "Troll_Boss" nor "Cave troll",
    /// and an empty or blank list ignores even empty names.
    /// </summary>
    [Theory]
    [InlineData("Troll", "Troll", null, true)]
    [InlineData(" troll , Greydwarf_Elite ", "TROLL", null, true)]
    [InlineData("Troll,Greydwarf_Elite", "greydwarf_elite", "x", true)]
    [InlineData("Troll, Greydwarf Brute", "Greydwarf_Elite", "greydwarf brute", true)]
    [InlineData("Troll", "Troll_Boss", "Cave troll", false)]
    [InlineData("", "Troll", "Troll", false)]
    [InlineData(" , ,", "", "", false)]
    public void IgnoredCreaturesMatchEitherNameWithoutCase(string specification, string prefab, string hover, bool ignored) =>
        Assert.Equal(ignored, new IgnoredCreatures(specification).Contains(prefab, hover));

    /// <summary>
    /// Swimming needs the swim switch; Attack, Dodge and WallRun need the attacks switch;
    /// Encumbered needs the encumbered switch. None always gives false, and a combined block is
    /// allowed only when every cause's switch is on.
    /// </summary>
    [Theory]
    [InlineData(StaminaBlock.None, true, true, true, false)]
    [InlineData(StaminaBlock.Swimming, true, false, false, true)]
    [InlineData(StaminaBlock.Swimming, false, true, true, false)]
    [InlineData(StaminaBlock.Attack, false, true, false, true)]
    [InlineData(StaminaBlock.Attack, true, false, true, false)]
    [InlineData(StaminaBlock.Dodge, false, true, false, true)]
    [InlineData(StaminaBlock.Dodge, true, false, true, false)]
    [InlineData(StaminaBlock.WallRun, false, true, false, true)]
    [InlineData(StaminaBlock.WallRun, true, false, true, false)]
    [InlineData(StaminaBlock.Encumbered, false, false, true, true)]
    [InlineData(StaminaBlock.Encumbered, true, true, false, false)]
    [InlineData(StaminaBlock.Swimming | StaminaBlock.Attack, true, true, false, true)]
    [InlineData(StaminaBlock.Swimming | StaminaBlock.Attack, true, false, false, false)]
    [InlineData(StaminaBlock.Encumbered | StaminaBlock.Dodge, false, true, false, false)]
    [InlineData(StaminaBlock.Encumbered | StaminaBlock.Swimming | StaminaBlock.WallRun, true, true, true, true)]
    public void BlockedRegenerationNeedsEverySwitchOfItsCauses(StaminaBlock blocks, bool swim, bool attacks, bool encumbered, bool allowed) =>
        Assert.Equal(allowed, SafeStaminaRules.AllowsBlockedRegeneration(blocks, swim, attacks, encumbered));
}

public class CookingRulesTests
{
    /// <summary>
    /// Every ingredient is tracked only when a recipe exists and it does not use just one
    /// ingredient.
    /// </summary>
    [Theory]
    [InlineData(true, false, true)]
    [InlineData(true, true, false)]
    [InlineData(false, false, false)]
    public void EveryIngredientIsTrackedOnlyForAllIngredientRecipes(bool hasRecipe, bool onlyOne, bool tracks) =>
        Assert.Equal(tracks, RecipeQuality.TracksEveryIngredient(hasRecipe, onlyOne));

    /// <summary>
    /// Widening needs counting on, a quality 1 lookup and an item whose single maximum quality is
    /// above 1.
    /// </summary>
    [Theory]
    [InlineData(true, 1, 2, true)]
    [InlineData(true, 1, 4, true)]
    [InlineData(false, 1, 2, false)]
    [InlineData(true, 2, 2, false)]
    [InlineData(true, -1, 2, false)]
    [InlineData(true, 1, 1, false)]
    public void OnlyQualityOneLookupsOfMultiQualityItemsCountEveryQuality(bool counting, int quality, int singleMax, bool widened) =>
        Assert.Equal(widened, RecipeQuality.CountEveryQuality(counting, quality, singleMax));

    [Fact]
    public void ReceiptsRoundTripCommittedAndRejected()
    {
        // An empty text holds no receipts, so every check reads None.
        var empty = StationAddReceipts.Parse("");
        Assert.Equal(StationAddDecision.None, empty.Check(7, 1));
        // Record returns the whole serialized text. Parsing it back between records shows both
        // decisions survive a round trip, while another sequence or id reads None.
        var text = empty.Record(7, 1, true);
        text = StationAddReceipts.Parse(text).Record(-9, 4, false);
        var read = StationAddReceipts.Parse(text);
        Assert.Equal(StationAddDecision.Committed, read.Check(7, 1));
        Assert.Equal(StationAddDecision.Rejected, read.Check(-9, 4));
        Assert.Equal(StationAddDecision.None, read.Check(7, 2));
        Assert.Equal(StationAddDecision.None, read.Check(-9, 1));
        Assert.Equal(StationAddDecision.None, read.Check(8, 1));
    }

    [Fact]
    public void PrunedReceiptsReadUnknownAndNewOnesNone()
    {
        var receipts = StationAddReceipts.Parse("");
        string text = null;
        // The receipt for id 5 is recorded on the same instance, so the later records for id 7
        // push it out.
        receipts.Record(5, 1, true);
        // Odd sequences are rejected and even ones committed. After 70 records only sequences 7 to
        // 70 remain, so earlier ones read Unknown. Sequences newer than any seen for an id, and
        // ids never seen, read None.
        for (long sequence = 1; sequence <= 70; sequence++) text = receipts.Record(7, sequence, sequence % 2 == 0);
        var read = StationAddReceipts.Parse(text);
        Assert.Equal(StationAddDecision.Unknown, read.Check(5, 1));
        Assert.Equal(StationAddDecision.Unknown, read.Check(7, 1));
        Assert.Equal(StationAddDecision.Unknown, read.Check(7, 6));
        Assert.Equal(StationAddDecision.Committed, read.Check(7, 8));
        Assert.Equal(StationAddDecision.Rejected, read.Check(7, 7));
        Assert.Equal(StationAddDecision.Committed, read.Check(7, 70));
        Assert.Equal(StationAddDecision.None, read.Check(7, 71));
        Assert.Equal(StationAddDecision.None, read.Check(5, 2));
        Assert.Equal(StationAddDecision.None, read.Check(6, 1));
        // Pruning keeps the stored text below 1200 characters.
        Assert.True(text.Length < 1200);
    }

    /// <summary>
    /// Each row breaks one part of an id,sequence,letter entry: no commas, a missing field, an
    /// unknown letter, a zero id, a negative sequence or an empty entry after a separator. Any such
    /// fault makes the whole text unreadable, so every check reads Unknown rather than None.
    /// </summary>
    [Theory]
    [InlineData("garbage")]
    [InlineData("7,1")]
    [InlineData("7,1,x")]
    [InlineData("0,1,c")]
    [InlineData("7,-1,c")]
    [InlineData("7,1,c;")]
    public void UnreadableReceiptsReadUnknown(string text)
    {
        var read = StationAddReceipts.Parse(text);
        Assert.Equal(StationAddDecision.Unknown, read.Check(7, 1));
        Assert.Equal(StationAddDecision.Unknown, read.Check(7, 2));
    }

    /// <summary>
    /// The remaining time is duration minus elapsed, divided by speed, rounded up to whole seconds
    /// and shown as m:ss or h:mm:ss. For example, 100 elapsed of 8000 at half speed leaves 7900 /
    /// 0.5 = 15800 seconds, shown as 4:23:20, and 0.5 seconds left shows as 0:01.
    /// </summary>
    [Theory]
    [InlineData(0d, 65f, 1f, "1:05")]
    [InlineData(60d, 120f, 2f, "0:30")]
    [InlineData(0d, 59.2f, 1f, "1:00")]
    [InlineData(10d, 10.5f, 1f, "0:01")]
    [InlineData(0d, 3600f, 1f, "1:00:00")]
    [InlineData(100d, 8000f, 0.5f, "4:23:20")]
    public void CountdownShowsRemainingRealTime(double elapsed, float duration, float speed, string text) =>
        Assert.Equal(text, FermentCountdown.Format(elapsed, duration, speed));

    /// <summary>
    /// Null comes back once elapsed reaches or passes the duration, for zero or negative speed, and
    /// whenever an input is NaN or the duration is infinite.
    /// </summary>
    [Theory]
    [InlineData(120d, 120f, 1f)]
    [InlineData(130d, 120f, 1f)]
    [InlineData(0d, 120f, 0f)]
    [InlineData(0d, 120f, -1f)]
    [InlineData(double.NaN, 120f, 1f)]
    [InlineData(0d, float.PositiveInfinity, 1f)]
    [InlineData(0d, 120f, float.NaN)]
    public void CountdownIsNullWhenDoneOrInvalid(double elapsed, float duration, float speed) =>
        Assert.Null(FermentCountdown.Format(elapsed, duration, speed));
}

public class FoodsRulesTests
{
    /// <summary>
    /// Kind and key are lower-cased and spaces and hyphens become underscores, so "Eitr Vigor-2"
    /// gives eitr_vigor_2 between the setting_ prefix and the _name or _help suffix.
    /// </summary>
    [Theory]
    [InlineData("Food", "Duration", "setting_food_duration_name", "setting_food_duration_help")]
    [InlineData("Mead", "HealthOverTime", "setting_mead_healthovertime_name", "setting_mead_healthovertime_help")]
    [InlineData("Food", "Eitr Vigor-2", "setting_food_eitr_vigor_2_name", "setting_food_eitr_vigor_2_help")]
    public void SettingKeysAreLowerCaseWithUnderscores(string kind, string key, string name, string help)
    {
        Assert.Equal(name, SettingTemplates.NameKey(kind, key));
        Assert.Equal(help, SettingTemplates.HelpKey(kind, key));
        Assert.Equal("setting_" + kind.ToLowerInvariant() + "_heading", SettingTemplates.HeadingKey(kind));
    }
}
