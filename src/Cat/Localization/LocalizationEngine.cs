/*
 * Parses the CSV into a language list and a table of key to one text per language, with every
 * lookup tied to one current language index. Loading happens on first use through EnsureLoaded, or
 * by the coroutines, which skip the work when already loaded unless forced. SetLanguage changes
 * the index and can refresh every uGUILocalization and TitleLocalizer in the scene. Lookups fall
 * back to the first column when a cell is empty, then fill {n} placeholders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cat.Localization
{
    // The game's texts by key and language, read from the localization CSV (Resources/Localization): its first row names
    // the languages ("Keys,English,French,..."), each next row is a key and its texts. A text missing in a language falls
    // back to the first language. Parameters are written {0}, {1}...
    public static class LocalizationEngine
    {
        public const string CSV_PATH = "Localization";

        private static List<string> languages = new List<string>();
        private static Dictionary<string, string[]> texts = new Dictionary<string, string[]>();
        /// <summary>
        /// Index into languages and into each text row; 0 is the first language, which is also the
        /// fallback column.
        /// </summary>
        private static int currentLanguage;

        public static bool LanguageChosen { get; private set; }
        private static bool Loaded => languages.Count > 0;

        public static IEnumerator CreateContentFromCSVCO(bool forceReload)
        {
            if (Loaded && !forceReload) yield break;
            LoadCSV(CSVReader.ReadFile_LoadOnly(CSV_PATH));
            yield return null;
        }

        // The sheets are the CSV shipped with the game: this reads it again
        public static IEnumerator LoadFromSheetsCO()
        {
            yield return CreateContentFromCSVCO(true);
        }

        private static void LoadCSV(string csvText)
        {
            // Remembers the current language by name before clearing, so a reload keeps it if the
            // new CSV still has that column.
            string current = Loaded ? GetLanguage() : null;
            languages = new List<string>();
            texts = new Dictionary<string, string[]>();
            // With empty CSV text both collections stay empty, so Loaded stays false and every
            // later EnsureLoaded reads the file again.
            if (string.IsNullOrEmpty(csvText)) return;

            // Strips carriage returns so Windows line ends don't stay at the end of the last cell
            // of each row.
            string[,] grid = CSVReader.SplitCSVGrid(csvText.Replace("\r", ""));
            int width = grid.GetLength(1);
            // Languages stop at the first empty header cell; any columns after it are ignored.
            for (int x = 1; x < width && !string.IsNullOrEmpty(grid[0, x]); x++)
                languages.Add(grid[0, x].Trim());

            for (int y = 1; y < grid.GetLength(0); y++)
            {
                string key = grid[y, 0];
                if (string.IsNullOrEmpty(key)) continue;
                var row = new string[languages.Count];
                for (int x = 0; x < languages.Count; x++)
                    row[x] = grid[y, x + 1] ?? "";
                // Keys are trimmed; when two rows have the same key, the later row wins.
                texts[key.Trim()] = row;
            }

            // FindIndex gives -1 when the kept language is gone, and Max turns it into 0. Example:
            // reloading while on "French" with no French column selects column 0.
            currentLanguage = System.Math.Max(0, current == null ? 0 : languages.FindIndex(l => l.Equals(current, StringComparison.OrdinalIgnoreCase)));
        }

        private static void EnsureLoaded()
        {
            if (!Loaded) LoadCSV(CSVReader.ReadFile_LoadOnly(CSV_PATH));
        }

        public static void SetLanguage(string language, bool refresh = true)
        {
            EnsureLoaded();
            int index = languages.FindIndex(l => l.Equals(language, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                Debug.LogWarning("No texts in " + language + ": keeping " + GetLanguage());
                // An unknown language keeps the current index, yet LanguageChosen is still set
                // true.
                index = currentLanguage;
            }
            currentLanguage = index;
            LanguageChosen = true;
            if (refresh) RefreshPostLanguageChange();
        }

        public static string GetLanguage()
        {
            EnsureLoaded();
            // "English" is returned only when the CSV gave no languages.
            return Loaded ? languages[currentLanguage] : "English";
        }

        // Every localized text on screen takes the current language
        public static void RefreshPostLanguageChange()
        {
            foreach (var loc in UnityEngine.Object.FindObjectsOfType<uGUILocalization>())
                loc.Trigger();
            foreach (var title in UnityEngine.Object.FindObjectsOfType<TitleLocalizer>())
                title.Trigger();
        }

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            return key != null && texts.ContainsKey(key);
        }

        public static bool TryGetText(string key, out string text, bool warn = true, params string[] args)
        {
            EnsureLoaded();
            if (key == null || !texts.TryGetValue(key, out var row))
            {
                if (warn) Debug.LogWarning("No text for key " + key);
                text = null;
                return false;
            }
            text = row[currentLanguage];
            // Example: a row "Keys=greet, English=Hello, French=" read in French gives "Hello".
            if (string.IsNullOrEmpty(text)) text = row[0];
            text = Fill(text, args);
            return true;
        }

        // The key itself when it has no text
        public static string GetText(string key, params string[] args)
        {
            return TryGetText(key, out var text, true, args) ? text : key;
        }

        public static string GetTextOrNone(string key, params string[] args)
        {
            return TryGetText(key, out var text, false, args) ? text : string.Empty;
        }

        private static string Fill(string text, string[] args)
        {
            if (args == null) return text;
            // Replaces each {i} with args[i], so "Day {0} of {1}" with ["3","9"] gives "Day 3 of
            // 9". Placeholders with no argument stay as written.
            for (int i = 0; i < args.Length; i++)
                text = text.Replace("{" + i + "}", args[i]);
            return text;
        }
    }
}
