using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Helpers on lists, arrays and other collections, callable as extensions or as ListUtilities.X(list, ...)
/// </summary>
public static class ListUtilities
{
    public static bool HasElements<T>(this IEnumerable<T> list)
        => list != null && list.Any();

    public static bool IsEmpty<T>(this IEnumerable<T> list)
        => list == null || !list.Any();

    public static bool IsNotNull<T>(IEnumerable<T> list)
        => list != null;

    public static bool NonZero<T>(this ICollection<T> list)
        => list != null && list.Count > 0;

    public static bool FastAny<T>(this ICollection<T> list)
        => list != null && list.Count > 0;

    /// <summary>
    /// Where, into a new List
    /// </summary>
    public static List<T> LWhere<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        => new List<T>(list.Where(predicate));

    public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
    {
        foreach (T x in list)
            action(x);
    }

    public static int RemoveWhere<T>(this List<T> list, Predicate<T> predicate)
        => list.RemoveAll(predicate);

    public static int RemoveWhere<TKey, TValue>(this Dictionary<TKey, TValue> dict, Func<KeyValuePair<TKey, TValue>, bool> predicate)
    {
        var toRemove = dict.Where(predicate).Select(pair => pair.Key).ToList();
        foreach (TKey key in toRemove)
            dict.Remove(key);
        return toRemove.Count;
    }

    /// <summary>
    /// Sorts the list in place by the given key (stable)
    /// </summary>
    public static void SortBy<T, TKey>(this List<T> list, Func<T, TKey> key)
    {
        var sorted = list.OrderBy(key).ToList();
        list.Clear();
        list.AddRange(sorted);
    }

    /// <summary>
    /// All the elements that share the smallest key
    /// </summary>
    public static IEnumerable<T> MinByAll<T, TKey>(this IEnumerable<T> list, Func<T, TKey> key)
    {
        var items = list.ToList();
        if (items.Count == 0) return items;
        TKey min = items.Select(key).Min();
        var comparer = Comparer<TKey>.Default;
        return items.Where(x => comparer.Compare(key(x), min) == 0);
    }

    public static List<TTo> CastList<TFrom, TTo>(this List<TFrom> list)
        => list.ConvertAll(x => (TTo)(object)x);

    public static IEnumerable<T> CastAll<T>(this System.Collections.IEnumerable list)
        => list.Cast<T>();

    /// <summary>
    /// Sum of the values weighted by weights, over the total weight
    /// </summary>
    public static float WeightedSum<T>(this IEnumerable<T> list, Func<T, float> value, float[] weights)
    {
        float sum = 0f, total = 0f;
        int i = 0;
        foreach (T x in list)
        {
            sum += value(x) * weights[i];
            total += weights[i];
            i++;
        }
        return total == 0f ? 0f : sum / total;
    }

    public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
        => key != null && dict.TryGetValue(key, out TValue value) ? value : default;

    /// <summary>
    /// Each element as before + element + after, joined by separator
    /// </summary>
    public static string ToJoinedString<T>(this IEnumerable<T> list, string before = "", string after = "", string separator = ", ")
        => list == null ? "" : string.Join(separator, list.Select(x => before + x + after));

    /// <summary>
    /// The pretty (localised) names of the definitions, joined
    /// </summary>
    public static string ToJoinedStringGame<T>(this IEnumerable<T> list) where T : GameElementDefinition
        => list == null ? "" : string.Join(", ", list.Select(x => x.GetPrettyName()));
}
