using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// A difficulty: the PConfig parameters (PConfig.Param<T>) it changes while it is the current one (DifficultyHandler).
[CreateAssetMenu(menuName = "Data/DifficultyData")]
public class DifficultyData : ScriptableObject
{
    public ModifiersCollection ModifiersCollection = new ModifiersCollection();
}

[Serializable]
public class ParamModifier
{
    // The name of the PConfig field (a Param<int/float/bool>) and the value it takes
    public string param;
    public float value;
}

[Serializable]
public class ModifiersCollection
{
    public List<ParamModifier> modifiers = new List<ParamModifier>();

    [NonSerialized] private Dictionary<string, object> previousValues = new Dictionary<string, object>();

    // Sets each parameter to its value, keeping the one it had
    public void RegisterModifiers()
    {
        foreach (ParamModifier m in modifiers)
        {
            object param = typeof(PConfig).GetField(m.param).GetValue(PConfig.I);
            FieldInfo valueField = param.GetType().GetField("value");
            if (!previousValues.ContainsKey(m.param)) previousValues[m.param] = valueField.GetValue(param);
            valueField.SetValue(param, Convert.ChangeType(m.value, valueField.FieldType));
        }
    }

    // Gives the parameters back the values they had
    public void UnregisterModifiers()
    {
        foreach (KeyValuePair<string, object> previous in previousValues)
        {
            object param = typeof(PConfig).GetField(previous.Key).GetValue(PConfig.I);
            param.GetType().GetField("value").SetValue(param, previous.Value);
        }
        previousValues.Clear();
    }
}
