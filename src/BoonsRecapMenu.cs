/*
 * Lists the boon events saved in the player's save data, one UIBoon row each. It also records new
 * boon events and traits into that save data. When more rows are needed they are cloned from the
 * first UIBoon, and surplus rows are hidden. Redraw runs after every addition and whenever the
 * menu opens.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BoonsRecapMenu : MessagePanel, IClearable
{
	public List<UIBoon> UIBoons = new List<UIBoon>();
	
	public override void Initialise()
	{
		// Collects the existing rows before base initialisation; Redraw needs at least one row to
		// clone from.
		UIBoons = GetComponentsInChildren<UIBoon>().ToList();
		
		base.Initialise();
		
		Redraw();
	}

	public override void OpenMenu(bool skipAnimation = false)
	{
		Redraw();
		
		base.OpenMenu(skipAnimation);
	}

	public void AddEvent(EventDefinition eDef)
	{
		if (GameElementDefinition.VERBOSE_DYNTRAITS) Cat.Debug.LogError("Added to SAVED BOONS " + eDef.GetPrettyName(false));
		Game.I.playerGameDetails.saveData.BoonsSaveData.BoonEventDefIDs.Add(eDef.ID);

		Redraw();
	}
	
	public void AddTrait(ParameterizedTrait pTrait, GameElementDefinition ged)
	{
		if (GameElementDefinition.VERBOSE_DYNTRAITS) Cat.Debug.LogError("Added to DYN TRAITS MESSAGE / SAVED BOONS " + pTrait.GetPrettyName(false) + " to " + (ged != null ? ged.name : "global"));
		pTrait.trait.SetEncountered();
		
		// Traits are saved with their parameters and a reference to the definition, or to null for
		// global, but Redraw only lists event boons.
		Game.I.playerGameDetails.saveData.BoonsSaveData.Boons.Add(new Boon
		{
			TraitID = pTrait.trait.ID,
			Refs = new [] {new GameDefRef(ged)},
			Params = pTrait.parameters
		});
		
		Redraw();
	}

	private void Redraw()
	{
		var boonSaveData= Game.I.playerGameDetails.saveData.BoonsSaveData;
		for (int i = 0; i < boonSaveData.BoonEventDefIDs.Count; i++)
		{
			if (UIBoons.Count <= i)
			{
				// Clones sit under the same parent as the first row.
				var copy = Instantiate(UIBoons[0], UIBoons[0].transform.parent);
				UIBoons.Add(copy);
			}

			int saveDefID = boonSaveData.BoonEventDefIDs[i];
			var ed = Game.I.eventController.GetEventByID(saveDefID);
			UIBoons[i].SetBoonEvent(ed);
			UIBoons[i].SetActive(true);
		}

		for (int i = boonSaveData.BoonEventDefIDs.Count; i < UIBoons.Count; i++)
		{
			UIBoons[i].SetActive(false);
		}
	}

	/// <summary>
	/// Empties both saved lists without redrawing; the rows refresh on the next open or addition.
	/// </summary>
	public void Clear()
	{
		Game.I.playerGameDetails.saveData.BoonsSaveData.BoonEventDefIDs.Clear();
		Game.I.playerGameDetails.saveData.BoonsSaveData.Boons.Clear();
	}
}
