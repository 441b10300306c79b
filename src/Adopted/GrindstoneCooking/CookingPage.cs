using System.Collections.Generic;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>Collects the lines of one skill page for a player at a level.</summary>
public sealed class SkillPage
{
    private readonly List<SkillPageLine> lines = new();

    public SkillPage(Player player, float level)
    {
        Player = player;
        Level = level;
    }

    public Player Player { get; }
    public float Level { get; }

    public void Add(string label, string value = "") => lines.Add(new SkillPageLine(label, value));

    public IReadOnlyList<SkillPageLine> Lines() => lines.AsReadOnly();
}

/// <summary>
/// The Cooking skill page: the kitchen perks at the page's level, as the hovers show them, and how
/// many dishes the player has made.
/// </summary>
public static class CookingPage
{
    public static void Write(SkillPage page)
    {
        var level = page.Level;
        page.Add(LarderText.Format("crafting_perks",
            Perks.ExtraFoodChance(level) * 100f, Perks.IngredientSaveChance(level) * 100f));
        page.Add(LarderText.Format("cooking_perks",
            (Perks.CookingSpeed(level) - 1f) * 100f, Perks.ExtraBurnTime(level) * 100f));
        page.Add(LarderText.Format("fermenting_perks", (Perks.FermentingSpeed(level) - 1f) * 100f));
        page.Add(LarderText.Format("made_dishes", DishDiscovery.Count(page.Player)));
    }
}
