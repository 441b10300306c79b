namespace ZalraRia.Larder.Cooking;

/// <summary>Rules for counting ingredients of any quality during a recipe check.</summary>
public static class RecipeQuality
{
    /// <summary>A recipe that needs all of its ingredients has every one counted.</summary>
    public static bool TracksEveryIngredient(bool hasRecipe, bool requireOnlyOneIngredient) =>
        hasRecipe && !requireOnlyOneIngredient;

    /// <summary>
    /// Only a quality-1 lookup during a recipe check, for an item that has more than one quality,
    /// counts every quality.
    /// </summary>
    public static bool CountEveryQuality(bool counting, int quality, int singleMax) =>
        counting && quality == 1 && singleMax > 1;
}
