/*
 * Converts between enum values and strings: names are trimmed before matching, numeric input
 * counts only when it names a declared value, and comma-separated lists are parsed ignoring case
 * and written with plain commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumUtil
{
    public static bool IsDefinedCaseInsensitive(Type enumType, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        // Compares each declared name with the trimmed input ignoring case; a numeric string never
        // matches a name.
        return Enum.GetNames(enumType).Any(n => string.Equals(n, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public static bool TryParse<T>(string value, out T result) where T : struct
    {
        // Case-sensitive by default.
        return TryParse(value, false, out result);
    }

    // Accepts value names (and name combinations of a [Flags] enum); numbers that name no value are rejected.
    public static bool TryParse<T>(string value, bool ignoreCase, out T result) where T : struct
    {
        // Set before any check, so every false return leaves the caller holding default(T).
        result = default(T);
        if (string.IsNullOrEmpty(value) || !Enum.TryParse(value.Trim(), ignoreCase, out result))
        {
            return false;
        }
        // Enum.TryParse also accepts numbers, so "7" for an enum with no 7 would yield (T)7; a
        // leading digit or sign marks such input and it is rejected unless the value is declared.
        // A [Flags] combination such as "A, B" is not declared either but starts with a letter, so
        // it passes.
        char first = value.Trim()[0];
        if (!Enum.IsDefined(typeof(T), result) && (char.IsDigit(first) || first == '-' || first == '+'))
        {
            result = default(T);
            return false;
        }
        return true;
    }

    // "A,B,C" -> [A, B, C]; unknown names are skipped.
    public static List<T> EnumStringListToEnumList<T>(string enumStringList) where T : struct
    {
        List<T> result = new List<T>();
        if (string.IsNullOrEmpty(enumStringList))
        {
            return result;
        }
        // Each piece is trimmed by TryParse; empty pieces from ",," or a trailing comma fail to
        // parse and are skipped.
        foreach (string item in enumStringList.Split(','))
        {
            T value;
            if (TryParse(item, true, out value))
            {
                result.Add(value);
            }
        }
        return result;
    }

    public static string EnumListToEnumStringList<T>(IEnumerable<T> enumList)
    {
        // A null list gives an empty string; values are joined with commas and no spaces.
        return enumList == null ? string.Empty : string.Join(",", enumList.Select(i => i.ToString()).ToArray());
    }
}
