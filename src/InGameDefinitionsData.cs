using System.Collections.Generic;

/// <summary>
/// The dynamic traits that the game added to its definitions (buildings, resources, creatures...) during a game,
/// kept by definition save key and written with the game save.
/// A definition keeps a reference to its DynamicTraits, so clearing and loading change them in place.
/// </summary>
public class InGameDefinitionsData : AbstractSaveData
{
    private Dictionary<string, DynamicTraits> dynamicTraits = new Dictionary<string, DynamicTraits>();
    private SavedDict<string, string> savedDynamicTraits = new SavedDict<string, string>("gddyn");

    public void GenerateDynamicTraits(GameElementDefinition def)
    {
        if (!dynamicTraits.ContainsKey(def.SaveKey))
        {
            dynamicTraits[def.SaveKey] = new DynamicTraits();
        }
    }

    public bool TryGetDynamicTraits(GameElementDefinition def, out DynamicTraits traits)
    {
        return dynamicTraits.TryGetValue(def.SaveKey, out traits);
    }

    public DynamicTraits GetDynamicTraits(GameElementDefinition def)
    {
        GenerateDynamicTraits(def);
        return dynamicTraits[def.SaveKey];
    }

    public void Clear()
    {
        foreach (DynamicTraits traits in dynamicTraits.Values)
        {
            traits.Clear();
        }
    }

    public void Save()
    {
        var json = new Dictionary<string, string>();
        foreach (var pair in dynamicTraits)
        {
            if (pair.Value.Any())
            {
                json[pair.Key] = pair.Value.JSON;
            }
        }

        savedDynamicTraits.SetValues(json);
        savedDynamicTraits.Save();
    }

    public void Load()
    {
        var json = new Dictionary<string, string>();
        savedDynamicTraits.Load();
        savedDynamicTraits.GetValues(json);

        Clear();
        foreach (var pair in json)
        {
            if (!dynamicTraits.TryGetValue(pair.Key, out DynamicTraits traits))
            {
                dynamicTraits[pair.Key] = traits = new DynamicTraits();
            }
            traits.JSON = pair.Value;
        }
    }
}
