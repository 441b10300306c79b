using System;
using System.Globalization;

namespace ZalraRia.Larder.Cooking;

public static class FermentCountdown
{
    /// <summary>
    /// Remaining real time of a brew as m:ss, or h:mm:ss from one hour on, rounded up to the
    /// second. Null once done, for invalid input, or when the speed is not positive.
    /// </summary>
    public static string Format(double elapsed, float duration, float speed)
    {
        if (!(speed > 0f)) return null;
        double remaining = (duration - elapsed) / speed;
        if (double.IsNaN(remaining) || double.IsInfinity(remaining) || remaining <= 0d) return null;
        long seconds = (long)Math.Ceiling(remaining);
        long hours = seconds / 3600, minutes = seconds / 60 % 60;
        return hours > 0
            ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", hours, minutes, seconds % 60)
            : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", minutes, seconds % 60);
    }
}
