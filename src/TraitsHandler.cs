/*
 * Holds the trait definitions loaded through DataLoader, either all at once in Initialise or
 * across frames in LoadAllCO. It also holds inspector-assigned definitions, grouped as creature,
 * CSS and various. Name lookups go through a lowercase-keyed cache that fills on first hit, while
 * ID lookups scan the whole list every time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TraitsHandler : MonoBehaviour
{
    #region Defition
    private List<TraitDefinition> allTraitDefinitions;
    
    [Header("Creature")]
    public TraitDefinition CrNoFood;
    public TraitDefinition CrNoMixRace;
    public TraitDefinition CrNoHousing;
    public TraitDefinition CrNoDeath;
    public TraitDefinition CrNoGrowth;
    public TraitDefinition CrNoWork;

    [Header("Creature - Dynamic")]
    public TraitDefinition CrSkilled;

    [Header("CSS")]
    public TraitDefinition CSSCanWork;
    public TraitDefinition CSSDoubleMalus;
    public TraitDefinition CSSNoFood;
    public TraitDefinition CSSWorkBonus;

    [Header("Various")]
    public TraitDefinition CropTrait;
    #endregion

    public void Initialise()
    {
        allTraitDefinitions = DataLoader.LoadAllTraits();
    }

    public IEnumerator LoadAllCO()
    {
        var res = new Pointer<List<TraitDefinition>>();
        yield return DataLoader.LoadAllTraitsCO(res);
        allTraitDefinitions = res.reference;
    }

    private System.Collections.Generic.Dictionary<string, TraitDefinition> traitCache = new System.Collections.Generic.Dictionary<string, TraitDefinition>();

    
    /// <summary>
    /// Fails before either load has run, because the list is null until then.
    /// </summary>
    public int NTraits => allTraitDefinitions.Count;
    public TraitDefinition GetTraitByName(string _name)
    {
        // Lowercasing the key makes differently cased names share one cache entry. Misses are not
        // cached, so an unknown name rescans the list on every call.
        _name = _name.ToLower();
        if (traitCache.ContainsKey(_name)) return traitCache[_name];

        for (int i = 0; i < allTraitDefinitions.Count; i++)
        {
            if (allTraitDefinitions[i].name.Equals(_name, StringComparison.InvariantCultureIgnoreCase))
            {
				traitCache[_name] = allTraitDefinitions[i];
                return allTraitDefinitions[i];
            }
        }
        return null;
    }

	public TraitDefinition GetTraitByID(int ID)
	{
		for (int i = 0; i < allTraitDefinitions.Count; i++)
		{
			if (allTraitDefinitions[i].ID == ID)
				return allTraitDefinitions[i];
		}
		return null;
	}

	public List<TraitDefinition> GetAllTraits()
    {
        if(allTraitDefinitions != null)
            return new List<TraitDefinition>(allTraitDefinitions);
        return new List<TraitDefinition>();
    }

    public List<TraitDefinition> GetAllTraits_NoAlloc()
    {
		// Returns the loaded list itself, so changing it changes the handler's data. Before
		// loading, a new empty list is returned on each call.
		if (allTraitDefinitions != null)
			return allTraitDefinitions;
		return new List<TraitDefinition>();
	}
}
