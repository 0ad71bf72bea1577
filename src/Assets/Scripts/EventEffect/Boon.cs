/*
 * Serializable save data for boons. Each Boon resolves its event, trait and target definition from
 * stored ids and refs every time a property is read. ReloadAllBoons rebuilds the static global
 * trait list from the saved boons.
 */
using System.Collections.Generic;
using UnityEngine;
using Cat;

[System.Serializable]
public class Boon
{
	public GameDefRef EventRef;
	public int TraitID;
	public GameDefRef[] Refs;
	public int[] Params;
	public EventDefinition Event=>this.EventRef.GED as EventDefinition;
	
	public ParameterizedTrait PTrait => new ParameterizedTrait(Trait,this.Params);
	
	public TraitDefinition Trait=>Game.I.traitsHandler.GetTraitByID(TraitID);
	/// <summary>
	/// Uses only the first ref, so Refs needs at least one element before this is read.
	/// </summary>
	public GameElementDefinition GED=> this.Refs[0].GED;
}

[System.Serializable]
public class BoonsSaveData
{
	public List<int> BoonEventDefIDs= new List<int>();
	public List<Boon> Boons = new List<Boon>();
	public void ReloadAllBoons()
	{
		// The list is cleared first, so reloading twice does not add global traits twice.
		GameElementDefinition.GlobalTraits.Clear();
		for (int i = 0; i < Boons.Count; i++)
		{
			Boon current = Boons[i];
			ParameterizedTrait pTrait = current.PTrait;
			// A boon with no target definition counts as global and goes back into GlobalTraits.
			// Boons that have a target are only logged here.
			if (current.GED == null)
			{
				if (GameElementDefinition.VERBOSE_DYNTRAITS)
				{
                    Cat.Debug.LogError("Reloaded on GLOBAL TRAITS " + pTrait.GetPrettyName(false));
				}
				GameElementDefinition.GlobalTraits.Add(pTrait);
			}
			else if (GameElementDefinition.VERBOSE_DYNTRAITS)
			{
                Cat.Debug.LogError("Reloaded boon on " + current.GED.name + " " + pTrait.GetPrettyName(false));
			}
		}
	}
}
