using System;
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;
using UnityEngine.UI;


[System.Serializable]
public class TagAssignment
{
    public ParameterizableTraitDefinition Trait;
    
    public GameElementDefinition[] OptionsSubset;

    public GameElementDefinition[] OptionsSubset2;

    public int Level = 1;

    public string GetPrettyName_Default()
    {
        // Have exactly one option --> Generate the trait and get the prettyname
        if (OptionsSubset.Length == 1)
            return SelectAndGetParameterizedTrait().GetPrettyName();
        else
            return new ParameterizedTrait(Trait, Parameters_Default).GetPrettyName();
    }
    public int[] Parameters_Default
    {
        get
        {
            return new int[] {(Level)};
        }
    }

    /// <summary>
    /// Selects a subset item if needed, then send the result
    /// </summary>
    public ParameterizedTrait SelectAndGetParameterizedTrait()
    {
        List<int> parameters = new List<int>();
        parameters.Add(Level);

        // Selection in the INITIAL SUBSET
        if (ListUtilities.HasElements(OptionsSubset))
        {
            var item = RandomUtilities.ChooseOne(OptionsSubset, true);
            parameters.Add((int)item.DefType);
            parameters.Add(item.ID);
        }
        else
        {
            parameters.Add(0);
            parameters.Add(0);
        }
        // Selection in the SECOND SUBSET
        if (ListUtilities.HasElements(OptionsSubset2))
        {
            var item = RandomUtilities.ChooseOne(OptionsSubset2, true);
            parameters.Add((int)item.DefType);
            parameters.Add(item.ID);
        }

        return new ParameterizedTrait(Trait, parameters.ToArray());
    }
}
