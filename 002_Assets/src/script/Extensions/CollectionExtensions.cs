/*
 * Extension helpers for lists, arrays, dictionaries and sequences. They cover debug formatting,
 * de-duplicating adds, bulk removal, membership checks, string conversion, stepping through arrays
 * and reordering dictionary keys. ToStringEx and ItemToString call each other to print nested
 * collections. The other helpers are independent, and none of them keeps state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public static class CollectionExtensions
{
    // "[a, b, c]", dictionaries as "[key: value, ...]", nested collections expanded; one item a line if multiLine.
    public static string ToStringEx(this IEnumerable collection, bool multiLine = false)
    {
        if (collection == null)
        {
            return "null";
        }
        if (collection is string)
        {
            // A string is an IEnumerable of chars, so it is returned as is rather than printed as
            // a list of characters.
            return (string)collection;
        }
        StringBuilder builder = new StringBuilder("[");
        string separator = multiLine ? ",\n" : ", ";
        bool isFirst = true;
        IDictionary dictionary = collection as IDictionary;
        // Dictionaries are walked by key so that each entry can be printed as "key: value" through
        // the indexer.
        IEnumerable items = dictionary != null ? (IEnumerable)dictionary.Keys : collection;
        foreach (object item in items)
        {
            // The first item gets no separator, only a leading newline in multi-line mode.
            builder.Append(isFirst ? (multiLine ? "\n" : string.Empty) : separator);
            builder.Append(dictionary != null ? ItemToString(item) + ": " + ItemToString(dictionary[item]) : ItemToString(item));
            isFirst = false;
        }
        // Empty input gives "[]" in both modes. For example, {1, 2} with multiLine gives the lines
        // "[", "1,", "2" and "]".
        return builder.Append(multiLine && !isFirst ? "\n]" : "]").ToString();
    }

    private static string ItemToString(object item)
    {
        if (item == null)
        {
            return "null";
        }
        IEnumerable nested = item as IEnumerable;
        // Nested collections are always printed on one line, whatever multiLine the outer call
        // used.
        return nested != null && !(item is string) ? nested.ToStringEx() : item.ToString();
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (T item in source)
        {
            action(item);
        }
    }

    public static bool AddUnique<T>(this IList<T> list, T item)
    {
        // Contains is a linear scan, so each add costs time proportional to the list's length.
        if (list.Contains(item))
        {
            return false;
        }
        list.Add(item);
        return true;
    }

    public static void AddRangeUnique<T>(this IList<T> list, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            // Duplicates inside items are skipped too, because each add checks the list as it
            // grows.
            list.AddUnique(item);
        }
    }

    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        // The hash set makes each membership test constant time. Every occurrence of a listed item
        // is removed, not just the first.
        HashSet<T> toRemove = new HashSet<T>(items);
        list.RemoveAll(toRemove.Contains);
    }

    public static bool ContainsAll<T>(this IEnumerable<T> source, IEnumerable<T> items)
    {
        // Duplicates in items are not counted, so [1] contains all of [1, 1]. An empty items
        // sequence gives true.
        return items.All(source.Contains);
    }

    public static string[] ToStringArray<T>(this IEnumerable<T> source)
    {
        // Null elements stay null, and string.Join writes them as empty, so [a, null, b] becomes
        // "a,,b".
        return source.Select(i => i == null ? null : i.ToString()).ToArray();
    }

    public static string ToCommaSeparatedString<T>(this IEnumerable<T> source)
    {
        return string.Join(",", source.ToStringArray());
    }

    // The item after current (the first if current is absent); past the end: the first if wrap, else current.
    public static T GetNextItem<T>(this T[] array, T current, bool wrap)
    {
        if (array.Length == 0)
        {
            return default(T);
        }
        // Array.IndexOf finds the first match, so with duplicates the step is taken from the first
        // copy.
        int index = Array.IndexOf(array, current);
        if (index < 0)
        {
            return array[0];
        }
        if (index + 1 < array.Length)
        {
            return array[index + 1];
        }
        // Example: on [A, B, C], current C gives A with wrap and C without.
        return wrap ? array[0] : current;
    }

    public static T LastOrDefaultFast<T>(this List<T> list)
    {
        return list.Count > 0 ? list[list.Count - 1] : default(T);
    }

    public static T[] Duplicate<T>(this T[] array)
    {
        // Clone is shallow, so reference elements are shared with the original array.
        return array == null ? null : (T[])array.Clone();
    }

    // A copy holding only the keys named in order, in that order (keys compare case-sensitively).
    public static Dictionary<TKey, TValue> SortDictionaryKeysByList<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, IList<TKey> order)
    {
        Dictionary<TKey, TValue> sorted = new Dictionary<TKey, TValue>();
        foreach (TKey key in order)
        {
            TValue value;
            // A key listed twice in order is added only once. Listed keys that are missing from
            // the dictionary are dropped.
            if (dictionary.TryGetValue(key, out value) && !sorted.ContainsKey(key))
            {
                sorted.Add(key, value);
            }
        }
        return sorted;
    }
}
