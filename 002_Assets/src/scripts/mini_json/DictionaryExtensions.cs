/*
 * Each typed reader goes through TryGetRaw, which treats a missing key and a null value alike: it
 * throws when asked to, otherwise reports absence so the caller returns its default. Conversions
 * use the invariant culture. Enum readers accept the enum value itself, a trimmed case-insensitive
 * name or a number through ToEnum. List readers take a comma-separated string or any other
 * sequence through AsItems. Overloads without a default require the key; overloads with one only
 * throw when asked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Readers for decoded JSON tables (Hashtable / IDictionary). A required value that is missing throws
// KeyNotFoundException; a value of the wrong form throws, so parsers can report the key.
public static class DictionaryExtensions
{
    /// <summary>
    /// Later entries overwrite existing keys; a null source does nothing.
    /// </summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
    {
        if (source == null)
        {
            return;
        }
        foreach (KeyValuePair<TKey, TValue> pair in source)
        {
            target[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// No check of any kind: a value of another type gives default(T) instead of throwing, and a
    /// Hashtable returns null for a missing key.
    /// </summary>
    public static T GetValue<T>(this IDictionary dictionary, object key)
    {
        object value = dictionary[key];
        return value is T ? (T)value : default(T);
    }

    public static T GetValue<T>(this IDictionary dictionary, object key, T defaultValue, bool throwExceptionsOnKeyNotFound = false)
    {
        object value;
        if (!TryGetRaw(dictionary, key, throwExceptionsOnKeyNotFound, out value))
        {
            return defaultValue;
        }
        if (value is T)
        {
            return (T)value;
        }
        // Example: a stored double 3.0 read as int gives 3; a string that does not parse throws
        // FormatException.
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public static int GetValueAsInteger(this IDictionary dictionary, object key)
    {
        return GetValueAsInteger(dictionary, key, 0, true);
    }

    public static int GetValueAsInteger(this IDictionary dictionary, object key, int defaultValue, bool throwExceptionsOnKeyNotFound = false)
    {
        object value;
        if (!TryGetRaw(dictionary, key, throwExceptionsOnKeyNotFound, out value))
        {
            return defaultValue;
        }
        // Doubles round to even: 2.5 gives 2 and 3.5 gives 4.
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    public static float GetValueAsFloat(this IDictionary dictionary, object key)
    {
        return GetValueAsFloat(dictionary, key, 0f, true);
    }

    public static float GetValueAsFloat(this IDictionary dictionary, object key, float defaultValue, bool throwExceptionsOnKeyNotFound = false)
    {
        object value;
        if (!TryGetRaw(dictionary, key, throwExceptionsOnKeyNotFound, out value))
        {
            return defaultValue;
        }
        return Convert.ToSingle(value, CultureInfo.InvariantCulture);
    }

    public static T GetValueAsEnum<T>(this IDictionary dictionary, object key)
    {
        return GetValueAsEnum(dictionary, key, default(T), true);
    }

    public static T GetValueAsEnum<T>(this IDictionary dictionary, object key, T defaultValue, bool throwExceptionsOnKeyNotFound = false)
    {
        object value;
        if (!TryGetRaw(dictionary, key, throwExceptionsOnKeyNotFound, out value))
        {
            return defaultValue;
        }
        return (T)ToEnum(typeof(T), value);
    }

    // A list (or comma separated string) of enum names or numbers; missing gives an empty array.
    public static T[] GetValueAsEnumArray<T>(this IDictionary dictionary, object key, bool throwExceptionsOnKeyNotFound = true)
    {
        object value;
        if (!TryGetRaw(dictionary, key, throwExceptionsOnKeyNotFound, out value))
        {
            return new T[0];
        }
        List<T> result = new List<T>();
        foreach (object item in AsItems(value))
        {
            // Example: "Fire, Ice" splits into two names whose spaces ToEnum trims.
            result.Add((T)ToEnum(typeof(T), item));
        }
        return result.ToArray();
    }

    // A list of enum names or numbers OR-ed into one [Flags] value; missing gives the empty value.
    public static T GetValueAsIntEnumFlags<T>(this IDictionary dictionary, object key, bool throwExceptionsOnKeyNotFound = true)
    {
        object value;
        long flags = 0;
        if (TryGetRaw(dictionary, key, throwExceptionsOnKeyNotFound, out value))
        {
            foreach (object item in AsItems(value))
            {
                // Example: names whose values are 1 and 4 combine to 5.
                flags |= Convert.ToInt64(ToEnum(typeof(T), item), CultureInfo.InvariantCulture);
            }
        }
        // With no key the result is the value 0 of T.
        return (T)Enum.ToObject(typeof(T), flags);
    }

    // A date string ("2014-03-01", "2014-03-01 12:00:00") or UTC seconds; missing gives the default.
    public static DateTime ParseDateTime(this IDictionary dictionary, object key, DateTime defaultValue)
    {
        object value;
        if (!TryGetRaw(dictionary, key, false, out value))
        {
            return defaultValue;
        }
        if (value is string)
        {
            // Parsed with the invariant culture; a string that does not parse throws
            // FormatException.
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
        }
        // Converted to Int32 first, so fractional seconds are rounded away.
        return EvlanixMath.UTCSecondsToDateTime(Convert.ToInt32(value, CultureInfo.InvariantCulture));
    }

    // The value is a table of texts by language name ({"English": "...", "German": "..."}) or a plain text;
    // falls back to English, then to the first text.
    public static string GetLocalizedSubItemValueAsString(this IDictionary dictionary, object key, SystemLanguage language)
    {
        object value;
        // The key is required, so a missing or null value throws before value is used.
        TryGetRaw(dictionary, key, true, out value);
        IDictionary texts = value as IDictionary;
        if (texts == null)
        {
            return value.ToString();
        }
        // The requested language wins, then English; keys match case-insensitively and null texts
        // are skipped.
        string text = FindText(texts, language.ToString()) ?? FindText(texts, SystemLanguage.English.ToString());
        if (text == null)
        {
            // Takes the table's first entry in enumeration order, null if that value is null; an
            // empty table returns null.
            foreach (DictionaryEntry entry in texts)
            {
                return entry.Value == null ? null : entry.Value.ToString();
            }
        }
        return text;
    }

    private static string FindText(IDictionary texts, string languageName)
    {
        foreach (DictionaryEntry entry in texts)
        {
            if (string.Equals(entry.Key.ToString(), languageName, StringComparison.OrdinalIgnoreCase) && entry.Value != null)
            {
                return entry.Value.ToString();
            }
        }
        return null;
    }

    private static bool TryGetRaw(IDictionary dictionary, object key, bool throwExceptionsOnKeyNotFound, out object value)
    {
        // Contains is checked first so the indexer is only read for present keys.
        value = dictionary.Contains(key) ? dictionary[key] : null;
        if (value == null && throwExceptionsOnKeyNotFound)
        {
            throw new KeyNotFoundException(string.Format("The key '{0}' does not exist in the collection.", key));
        }
        return value != null;
    }

    private static IEnumerable AsItems(object value)
    {
        // Strings are tested first because a string is itself a sequence of characters; empty
        // pieces from ",," are dropped.
        if (value is string)
        {
            return ((string)value).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
        IEnumerable items = value as IEnumerable;
        // A value that is not a sequence is treated as a single item.
        return items ?? new object[] { value };
    }

    private static object ToEnum(Type enumType, object value)
    {
        if (value != null && value.GetType() == enumType)
        {
            return value;
        }
        string name = value as string;
        if (name != null)
        {
            // A name not in the enum throws ArgumentException.
            return Enum.Parse(enumType, name.Trim(), true);
        }
        // Numbers are not checked against the defined values, so 99 becomes an undefined value of
        // the enum.
        return Enum.ToObject(enumType, Convert.ToInt64(value, CultureInfo.InvariantCulture));
    }
}
