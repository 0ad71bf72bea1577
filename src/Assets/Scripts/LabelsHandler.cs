/*
 * Loads every label definition through DataLoader once, then answers lookups from two static
 * dictionaries built from that list, and removes a label's link from both pipos it joins.
 * InitialiseCO must finish before any lookup, or the lookups see the empty collections the fields
 * start with.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The label definitions (tags and the links between pips): loaded once before the scenes wake, looked up by name or ID
public class LabelsHandler : MonoSingleton<LabelsHandler>
{
    private static List<LabelDefinition> allLabelDefs = new List<LabelDefinition>();
    private static Dictionary<string, LabelDefinition> labelsByName = new Dictionary<string, LabelDefinition>();
    private static Dictionary<int, LabelDefinition> labelsByID = new Dictionary<int, LabelDefinition>();

    public static IEnumerator InitialiseCO()
    {
        Pointer<List<LabelDefinition>> reff = new Pointer<List<LabelDefinition>>();
        yield return DataLoader.LoadAllLabelDefinitionsCO(reff, false, false);
        allLabelDefs = reff.reference;

        labelsByName = new Dictionary<string, LabelDefinition>();
        labelsByID = new Dictionary<int, LabelDefinition>();
        foreach (var ld in allLabelDefs)
        {
            // A later definition with the same name or ID replaces an earlier one in its
            // dictionary, while the list keeps both.
            labelsByName[ld.name] = ld;
            labelsByID[ld.ID] = ld;
        }
    }

    public List<LabelDefinition> GetAllLabelDefs()
    {
        return allLabelDefs;
    }

    public LabelDefinition GetLabelDefByName(string labelName)
    {
        if (labelsByName.TryGetValue(labelName, out var ld))
            return ld;
        Debug.LogWarning("No label named " + labelName);
        return null;
    }

    public LabelDefinition GetLabelDefByID(int id)
    {
        // Unlike the name lookup, an unknown ID gives null without a warning.
        labelsByID.TryGetValue(id, out var ld);
        return ld;
    }

    // Removes the target's link of that label, on both ends of the link
    public void RemoveTagLink(Pipo target, LabelDefinition labelDef)
    {
        if (target == null || labelDef == null || !target.HasTagLink(labelDef.ID))
            return;

        // The other end is taken from the link before the target drops it.
        Pipo other = target.GetTagLink(labelDef.ID).Other;
        target.RemoveTagLink(labelDef.ID);
        if (other != null && other.HasTagLink(labelDef.ID))
            other.RemoveTagLink(labelDef.ID, false);
    }
}
