using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps, day by day, the values of the scales and the resources of the current game (by their unique entity id), for the
/// graphs of the events tree and the agepedia. Written into the game save with each turn's save, read back on load.
/// </summary>
public class HistoryHelper : MonoSingleton<HistoryHelper>
{
    const string SAVE_KEY = "history";
    const string EXPORT_FILE = "/history.json";

    [Serializable]
    class Entry
    {
        public string key;
        public List<float> values = new List<float>();
    }

    [Serializable]
    class HistorySaveData
    {
        public int startDay;
        public List<Entry> entries = new List<Entry>();
    }

    HistorySaveData data = new HistorySaveData();
    Dictionary<string, Entry> entriesByKey = new Dictionary<string, Entry>();

    /// <summary> The day of the first value of each history. </summary>
    public int StartHistoryDay => data.startDay;

    public List<float> GetStatisticHistory(GameElementDefinition def)
    {
        return def != null && entriesByKey.TryGetValue(def.UNIQUE_ENTITY_ID, out Entry e) ? e.values : null;
    }

    /// <summary> Records today's values and puts the history into the game save; exported also writes it to a file. </summary>
    public void SaveHistory(bool exported = false)
    {
        int index = Game.CurrentDay - data.startDay;
        if (index < 0 || entriesByKey.Count == 0)
        {
            data = new HistorySaveData { startDay = Game.CurrentDay };
            entriesByKey.Clear();
            index = 0;
        }
        foreach (ScaleDefinition scale in Game.I.scalesHandler.AllScales)
        {
            Record(scale, index, Game.I.scalesHandler.GetRawValue(scale));
        }
        foreach (ResourceType type in Game.I.resourcesHandler.GetAllResourceTypes())
        {
            Record(type, index, Game.I.resourcesHandler.GetTotalValueFor(type));
        }
        Game.I.saveSystemGame.SetSerialized(SAVE_KEY, data);
        if (exported)
        {
            JSONSaveSystem.WriteFile(Application.persistentDataPath + EXPORT_FILE, JsonUtility.ToJson(data, true));
        }
    }

    // Sets the value of the day at index, forgetting later days (a replayed day) and filling skipped ones with the last value
    void Record(GameElementDefinition def, int index, float value)
    {
        if (!entriesByKey.TryGetValue(def.UNIQUE_ENTITY_ID, out Entry e))
        {
            e = new Entry { key = def.UNIQUE_ENTITY_ID };
            data.entries.Add(e);
            entriesByKey.Add(e.key, e);
        }
        if (e.values.Count > index)
        {
            e.values.RemoveRange(index, e.values.Count - index);
        }
        while (e.values.Count < index)
        {
            e.values.Add(e.values.Count > 0 ? e.values[e.values.Count - 1] : value);
        }
        e.values.Add(value);
    }

    // Every save writes the history, so a saved game without one is a bad save: the load throws here, and Game's start
    // takes it as a load bug (hadLoadBug)
    public void LoadHistory()
    {
        data = Game.I.saveSystemGame.GetSerialized<HistorySaveData>(SAVE_KEY);
        entriesByKey.Clear();
        foreach (Entry e in data.entries)
        {
            entriesByKey[e.key] = e;
        }
    }
}
