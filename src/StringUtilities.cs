using System;
using System.Globalization;

public static class StringUtilities
{
    public static string Capitalize(this string s)
        => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);

    public static string CapitalizeWords(this string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        var words = s.Split(' ');
        for (int i = 0; i < words.Length; i++)
            words[i] = words[i].Capitalize();
        return string.Join(" ", words);
    }

    /// <summary>
    /// The enum value named by the string (case ignored)
    /// </summary>
    public static T Parse<T>(this string s) where T : struct, Enum
        => (T)Enum.Parse(typeof(T), s.Trim(), true);

    /// <summary>
    /// With an explicit sign: +3, -3, 0
    /// </summary>
    public static string ToNumberString(this int n)
        => n > 0 ? "+" + n.ToString(CultureInfo.InvariantCulture) : n.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Seconds of play as hours and minutes, e.g. 12h 05m
    /// </summary>
    public static string ToPlayTimeText(this float seconds)
    {
        int totalMinutes = (int)(seconds / 60f);
        return $"{totalMinutes / 60}h {totalMinutes % 60:00}m";
    }
}
