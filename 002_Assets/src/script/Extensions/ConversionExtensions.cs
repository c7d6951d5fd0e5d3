/*
 * Most methods are thin wrappers. They add the comma splitting, null checks and integer parsing,
 * and pass enum parsing, email checks and time math to EnumUtil, TextUtils and EvlanixMath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// Parsing and formatting of the comma lists, enum names and UTC seconds kept in settings.
public static class ConversionExtensions
{
    public static List<string> ToStringList(this string commaSeparated)
    {
        if (string.IsNullOrEmpty(commaSeparated))
        {
            return new List<string>();
        }
        // Items are trimmed and blanks are dropped, so " a, ,b " gives [a, b].
        return commaSeparated.Split(',').Select(i => i.Trim()).Where(i => i.Length > 0).ToList();
    }

    public static List<int> ToInt32List(this string commaSeparated)
    {
        List<int> result = new List<int>();
        foreach (string item in commaSeparated.ToStringList())
        {
            int value;
            // Parsing uses invariant culture and integer style. Entries that fail to parse, such
            // as "x" or "3.5", are skipped, so "1,x,3" gives [1, 3].
            if (int.TryParse(item, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                result.Add(value);
            }
        }
        return result;
    }

    public static List<T> ToEnumList<T>(this string commaSeparated) where T : struct
    {
        return EnumUtil.EnumStringListToEnumList<T>(commaSeparated);
    }

    public static bool TryParse<T>(this string value, out T result) where T : struct
    {
        return EnumUtil.TryParse(value, out result);
    }

    public static bool IsValidEmail(this string email)
    {
        // A null address is rejected here and is never passed to TextUtils.
        return email != null && TextUtils.IsValidEmail(email);
    }

    public static DateTime UTCSecondsToDateTime(this int utcSeconds)
    {
        return EvlanixMath.UTCSecondsToDateTime(utcSeconds);
    }

    public static int DateTimeToUTCSeconds(this DateTime dateTime)
    {
        return EvlanixMath.DateTimeToUTCSeconds(dateTime);
    }
}
