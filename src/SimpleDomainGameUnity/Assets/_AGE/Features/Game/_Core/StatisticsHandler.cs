/*
 * Keeps every count in one dictionary whose keys join scope, type and parameter with '|'. Each
 * increment touches all three scopes at once. Scopes are cleared by key prefix, and saving or
 * loading moves one scope at a time through the save system that Initialise sets, so Initialise
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Counts what happens (StatisticType) over the whole profile (Global), the current game (Game) and the current turn (Turn),
/// in total and per parameter (a definition's unique entity id), and keeps the counts in the stats save.
/// </summary>
public class StatisticsHandler : MonoBehaviour
{
    public const string TOTAL = "total";
    private static readonly StatisticScope[] countedScopes = { StatisticScope.Global, StatisticScope.Game, StatisticScope.Turn };

    [Serializable]
    private class ScopeSaveData
    {
        public string[] keys;
        public float[] values;
    }

    private ISaveSystem saveSystem;
    private Dictionary<string, float> values = new Dictionary<string, float>();

    public static string GetKey(StatisticScope scope, StatisticType type, string parameter)
    {
        // Example: Game scope with parameter "Farm" gives "Game|<type>|farm", and a null or empty
        // parameter maps to total.
        return $"{scope}|{type}|{(string.IsNullOrEmpty(parameter) ? TOTAL : parameter.ToLower())}";
    }

    public void Initialise(ISaveSystem saveSystem)
    {
        this.saveSystem = saveSystem;
        LoadStatistics(StatisticScope.Global);
        LoadStatistics(StatisticScope.Game);
    }

    public void Increment(StatisticType type, float amount = 1) => Increment(type, TOTAL, amount);

    public void Increment(StatisticType type, string parameter, float amount = 1)
    {
        foreach (StatisticScope scope in countedScopes)
        {
            Add(GetKey(scope, type, TOTAL), amount);
            // Each scope gets the total key, plus the parameter key when one is given, so the
            // total sums every parameter.
            if (parameter != TOTAL) Add(GetKey(scope, type, parameter), amount);
        }
    }

    public void Decrement(StatisticType type, string parameter, float amount = 1) => Increment(type, parameter, -amount);

    private void Add(string key, float amount)
    {
        // A missing key reads as 0, so the first Add creates the entry.
        values.TryGetValue(key, out float v);
        values[key] = v + amount;
    }

    public float GetValue(StatisticScope scope, StatisticType type, string parameter)
    {
        values.TryGetValue(GetKey(scope, type, parameter), out float v);
        return v;
    }

    // The share, in percent, of a parameter's count in the total of its statistic.
    public float GetPercent(string key)
    {
        values.TryGetValue(key, out float v);
        // The total key is built by replacing whatever follows the last '|' with total. Example: a
        // count of 3 against a total of 12 gives 25, and a zero or missing total gives 0.
        values.TryGetValue(key.Substring(0, key.LastIndexOf('|') + 1) + TOTAL, out float total);
        return total == 0 ? 0 : 100f * v / total;
    }

    private void ClearScope(StatisticScope scope)
    {
        string prefix = scope + "|";
        // The keys are copied to a list first, because the dictionary can't be changed while its
        // keys are being enumerated.
        foreach (string key in values.Keys.Where(k => k.StartsWith(prefix)).ToList()) values.Remove(key);
    }

    public void ResetGame()
    {
        ClearScope(StatisticScope.Game);
        ClearScope(StatisticScope.Turn);
    }

    public void InitialiseLogging(bool justLoaded)
    {
        ClearScope(StatisticScope.Turn);
        if (justLoaded) LoadStatistics(StatisticScope.Turn);
    }

    public void StepDay(int day)
    {
        ClearScope(StatisticScope.Turn);
    }

    public void EndGame()
    {
        // Turn counts are not saved here.
        SaveStatistics(StatisticScope.Game);
        SaveStatistics(StatisticScope.Global);
    }

    public void SaveStatistics(StatisticScope scope)
    {
        string prefix = scope + "|";
        var scoped = values.Where(p => p.Key.StartsWith(prefix)).ToList();
        saveSystem.SetSerialized("stats_" + scope, new ScopeSaveData { keys = scoped.Select(p => p.Key).ToArray(), values = scoped.Select(p => p.Value).ToArray() });
    }

    public void LoadStatistics(StatisticScope scope)
    {
        // Clearing the scope first makes loaded values replace the current ones; a save with no
        // keys leaves the scope empty.
        ClearScope(scope);
        ScopeSaveData data = saveSystem.GetSerializedOrNew<ScopeSaveData>("stats_" + scope);
        for (int i = 0; data.keys != null && i < data.keys.Length; i++) values[data.keys[i]] = data.values[i];
    }
}
