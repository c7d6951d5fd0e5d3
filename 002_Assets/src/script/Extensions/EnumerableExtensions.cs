using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// Weighted and shuffled picks from sequences, and the single flags of a [Flags] enum value.
public static class EnumerableExtensions
{
    // A random element with chance proportional to its weight; default when empty or every weight is 0 (or less).
    public static T RandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector)
    {
        List<T> items = source.ToList();
        float total = 0f;
        foreach (T item in items)
        {
            total += Math.Max(0f, weightSelector(item));
        }
        if (total <= 0f)
        {
            return default(T);
        }
        float roll = UnityEngine.Random.Range(0f, total);
        T last = default(T);
        foreach (T item in items)
        {
            float weight = Math.Max(0f, weightSelector(item));
            if (weight <= 0f)
            {
                continue;
            }
            if (roll < weight)
            {
                return item;
            }
            roll -= weight;
            last = item;
        }
        return last;
    }

    public static IEnumerable<T> OrderRandomly<T>(this IEnumerable<T> source)
    {
        List<T> items = source.ToList();
        for (int i = items.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = items[i];
            items[i] = items[j];
            items[j] = swap;
        }
        return items;
    }

    // The declared single-bit values set in a [Flags] value, lowest first.
    public static IEnumerable GetIndividualFlags(this Enum value)
    {
        long bits = Convert.ToInt64(value);
        List<Enum> flags = new List<Enum>();
        foreach (Enum flag in Enum.GetValues(value.GetType()))
        {
            long flagBits = Convert.ToInt64(flag);
            if (flagBits != 0 && (flagBits & (flagBits - 1)) == 0 && (bits & flagBits) == flagBits && !flags.Contains(flag))
            {
                flags.Add(flag);
            }
        }
        return flags;
    }
}
