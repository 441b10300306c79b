/*
 * Advances a cook timer: time before cookTime runs at speed, and time after it is slowed by
 * 1/(1+extraBurn), with a step that crosses cookTime split between the two rates.
 */
namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class CookClock
{
    public static float Advance(float cooked, float elapsed, float cookTime, float speed, float extraBurn)
    {
        var burn = 1f / (1f + extraBurn);
        if (cooked >= cookTime) return cooked + elapsed * burn;

        // With cooked 8, cookTime 10, speed 2 and elapsed 3, raw is 1, so the result is 10 +
        // 2·burn.
        var raw = (cookTime - cooked) / speed;
        return elapsed <= raw ? cooked + elapsed * speed : cookTime + (elapsed - raw) * burn;
    }

    public static bool IsVanilla(float speed, float extraBurn)
    {
        return speed <= 1f && extraBurn <= 0f;
    }
}
