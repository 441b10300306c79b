using System.Text;

namespace ZalraRia.Larder.Foods;

/// <summary>
/// Translation keys for per-item settings texts, such as <c>setting_food_duration_name</c>.
/// Letters are lower-cased and every other character but a digit becomes '_'.
/// </summary>
public static class SettingTemplates
{
    public static string NameKey(string kind, string key) => Key(kind, key, "name");

    public static string HeadingKey(string kind) => Key(kind, null, "heading");

    public static string HelpKey(string kind, string key) => Key(kind, key, "help");

    private static string Key(string kind, string key, string part)
    {
        var text = new StringBuilder("setting_");
        Append(text, kind);
        if (key != null) Append(text.Append('_'), key);
        return text.Append('_').Append(part).ToString();
    }

    private static void Append(StringBuilder text, string value)
    {
        foreach (var c in value.ToLowerInvariant())
            text.Append(c is >= 'a' and <= 'z' or >= '0' and <= '9' ? c : '_');
    }
}
