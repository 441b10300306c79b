// Stand-in for BepInEx.Configuration.TomlTypeConverter: the .cfg text form of string, bool, int, long, float, double and enum values.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BepInEx.Configuration
{
    public static class TomlTypeConverter
    {
        /// <summary>
        /// Only these seven kinds are accepted here. BepInEx also converts the other integer types
        /// and Unity types such as Color and Vector3, and lets plug-ins add converters, so binding
        /// any of those throws in this stub but not in BepInEx.
        /// </summary>
        public static bool CanConvert(Type type) =>
            type.IsEnum || type == typeof(string) || type == typeof(bool) || type == typeof(int) ||
            type == typeof(long) || type == typeof(float) || type == typeof(double);

        public static string ConvertToString(object value, Type valueType)
        {
            Require(valueType);
            return value switch
            {
                string s => Escape(s),
                bool b => b.ToString().ToLowerInvariant(),
                IFormattable f when !valueType.IsEnum => f.ToString(null, CultureInfo.InvariantCulture),
                null => "",
                _ => value.ToString(),
            };
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            Require(valueType);
            if (valueType.IsEnum)
                return Enum.Parse(valueType, value, true);
            if (valueType == typeof(string))
                return Regex.IsMatch(value, @"^""?\w:\\(?!\\)(?!.+\\\\)") ? value : Unescape(value);
            if (valueType == typeof(bool))
                return bool.Parse(value);
            if (valueType == typeof(int))
                return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (valueType == typeof(long))
                return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (valueType == typeof(float))
                return float.Parse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
            return double.Parse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }

        public static T ConvertToValue<T>(string value) => (T)ConvertToValue(value, typeof(T));

        private static void Require(Type valueType)
        {
            if (valueType == null)
                throw new ArgumentNullException(nameof(valueType));
            if (!CanConvert(valueType))
                throw new InvalidOperationException($"Cannot convert from type {valueType}");
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder(text.Length + 2);
            foreach (char c in text)
                sb.Append(c switch
                {
                    '\0' => @"\0",
                    '\a' => @"\a",
                    '\b' => @"\b",
                    '\t' => @"\t",
                    '\n' => @"\n",
                    '\v' => @"\v",
                    '\f' => @"\f",
                    '\r' => @"\r",
                    '\'' => @"\'",
                    '\\' => @"\\",
                    '"' => "\\\"",
                    _ => c.ToString(),
                });
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0)
                return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i + 1 == text.Length)
                {
                    sb.Append(text[i]);
                    continue;
                }
                char next = text[++i];
                sb.Append(next switch
                {
                    '0' => "\0",
                    'a' => "\a",
                    'b' => "\b",
                    't' => "\t",
                    'n' => "\n",
                    'v' => "\v",
                    'f' => "\f",
                    'r' => "\r",
                    '\'' => "'",
                    '\\' => "\\",
                    '"' => "\"",
                    _ => "\\" + next,
                });
            }
            return sb.ToString();
        }
    }
}
