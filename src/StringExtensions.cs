/*
 * String helpers for clamping, testing for null or empty, and coloring. ColorMatch finds each
 * whole-word occurrence of match, ignoring case, and replaces it with match capitalized and
 * wrapped in the color through HTMLColor.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensions
{
    /// <summary>
    /// Keeps at most nChars characters. For example, "harvest".ClampTo(4) gives "harv", and a
    /// shorter string comes back whole.
    /// </summary>
    public static string ClampTo(this string str, int nChars)
        => str.Substring(0, Mathf.Min(str.Length, nChars));
    public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
    public static bool Exists(this string s) => !string.IsNullOrEmpty(s);
    /// <summary>
    /// A null or empty s never matches, not even an empty matchString.
    /// </summary>
    public static bool Matches(this string s, string matchString)
        => !string.IsNullOrEmpty(s) && s == matchString;
    public static string ColorMatch(this string s, string match, string hexColor)
    {
        var pattern = Regex.Escape(match);
        // Every occurrence takes the casing of the capitalized match text, not its own.
        return Regex.Replace(s, $"(?i)\\b{pattern}\\b", match.Capitalize().HTMLColor(hexColor));
    }

    public static string Color(this string s, string hexColor) => s.HTMLColor(hexColor);
}
