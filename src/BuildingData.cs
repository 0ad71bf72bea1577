/*
 * Copies one building's runtime state into plain fields and back again. SetValues reads from a
 * live Building. Save then writes each field under a key made of the "bd" prefix, the building id
 * and a short suffix. Load reads the same keys, and GetValues applies them to a freshly built
 * Building, so each pair must run in that order and use matching keys. Special states go through
 * one BuildingSpecialStateData per state, and the dwelling-only counters are carried for every
 * building but applied only to dwellings.
 */
using System;
using UnityEngine;

public class BuildingData : AbstractSaveData
{

	public BuildingSaveData saveData = new BuildingSaveData();
	/// <summary>
	/// Forms every key this object writes, so two instances with the same id overwrite each other's
	/// entries.
	/// </summary>
	private int buildingId;
	public int terrainId;
	public SavedList<int> workerUIDs;
	public int inputCreatureId;
	bool _activated;
	bool _weWantThisActivated;
	bool _wasActivatedLastTurn;
	BuildingState buildingState;
	private int currentProductionExchangeIndex;

	bool blockedProduction;
	bool halvedProduction;
	bool allPipsBlocked;
	int CurrentProductionStage;
	int CurrentBuildingStage;
	int TargetBuildingStage;

	int nSpecialStates;
	BuildingSpecialStateData[] buildingSpecialStateDatas;

	int _hungerTurnsCount;
	int _currentTotalGenerationStep;


	int actionBuildingDefID;
	const string prefix = "bd";
	DynamicTraits dynamicTraits = new DynamicTraits();
	public BuildingData(int buildingId)
	{
		this.buildingId = buildingId;
		// The worker list keeps its own key (id 5 gives "bdwks5") and writes itself when Save
		// calls workerUIDs.Save.
		workerUIDs = new SavedList<int>(prefix + "wks" + buildingId);
	}

	public void SetValues(Building b)
	{
		// Placed-inside and target UIDs are written into the building's save data first, so they
		// travel with the assignment to saveData at the end of this method.
		b.saveData.PlacedInsideUIDs = new int[b.NPlacedInside];
		for (int i = 0; i < b.NPlacedInside; i++)
			b.saveData.PlacedInsideUIDs[i] = b.GetPlacedInside(i).UID;

		// Null targets are dropped before the array is sized, so the count matches and GetUID is
		// never called on null.
		b.targetCreatures.RemoveWhere(x => x == null);
		b.saveData.TargetCreatureUIDs = new int[b.targetCreatures.Count];
		for (int i = 0; i < b.targetCreatures.Count; i++)
			b.saveData.TargetCreatureUIDs[i] = b.targetCreatures[i].GetUID();

		terrainId = b.GetTerrain().GetMapId();
		buildingState = b.state;

		workerUIDs.SetValues(b.GetWorkers().ConvertAll(x => x.GetUID()));
		// 0 stands for no input creature.
		inputCreatureId = b.InputCreature != null ? b.InputCreature.UID : 0;

		CurrentProductionStage = b.CurrentProductionStage;
		CurrentBuildingStage = b.CurrentBuildingStage;
		TargetBuildingStage = b.TargetBuildingStage;

		_activated = b.Activated;
		_weWantThisActivated = b.WeWantThisActivated();
		_wasActivatedLastTurn = b._wasActivatedLastTurn;

		currentProductionExchangeIndex = b.currentExchangeId;

		blockedProduction = b.blockedProduction;
		halvedProduction = b.halvedProduction;
		allPipsBlocked = b.allPipsBlocked;

		nSpecialStates = b.SpecialStatesNumber;
		buildingSpecialStateDatas = new BuildingSpecialStateData[nSpecialStates];
		for (int i = 0; i < nSpecialStates; i++)
		{
			// Each special state gets its own data object keyed by building id and slot index.
			buildingSpecialStateDatas[i] = new BuildingSpecialStateData(buildingId, i);
			buildingSpecialStateDatas[i].SetValues(b.GetSpecialState(i));
		}

		// 0 stands for no action definition; GetValues restores only positive IDs.
		actionBuildingDefID = b.actionBuildingDef ? b.actionBuildingDef.ID : 0;

		// Non-dwellings leave both counters at their defaults, and those defaults are still saved.
		var asDwelling = b as BuildingDwelling;
		if (asDwelling != null)
		{
			_hungerTurnsCount = asDwelling._hungerTurnsCount;
			_currentTotalGenerationStep = asDwelling.CurrentTotalGenerationStep;
		}

		saveData = b.saveData;
		dynamicTraits = b.DynamicTraits;
	}

	public BuildingState BuildingState => buildingState;

	/// <summary>
	/// Applies loaded values to a building that already exists on its tile. The state is set before
	/// the stages so that ruins can reset them, and RefreshPostLoad runs last, after every field
	/// and the position are in place.
	/// </summary>
	public void GetValues(Building b)
	{
		b.DynamicTraits = dynamicTraits;
		b.SetState(buildingState, true);
		// Ruins always restore at building stage 0, whatever stage was saved; the zeroes also
		// overwrite this object's own fields.
		if (buildingState == BuildingState.Ruins)
		{
			TargetBuildingStage = 0;
			CurrentBuildingStage = 0;
		}
		b.ForceBuildingStage(CurrentBuildingStage);
		b.SetTargetBuildingStage(TargetBuildingStage);

		// Workers and the input creature are handed over as raw IDs; this method does not look the
		// creatures up.
		workerUIDs.GetValues(out int[] loadedWorkerUIDs);
		b.loadedWorkerSequentialIDs = loadedWorkerUIDs;
		b.loadedInputCreatureUID = inputCreatureId;
		b.SetActivated(_activated);
		b.SetWeWantActivated(_weWantThisActivated);
		b._wasActivatedLastTurn = _wasActivatedLastTurn;
		b.currentExchangeId = currentProductionExchangeIndex;
		// An out-of-range index falls back to 0. For example, a definition with 2 exchanges and a
		// saved index of 3 logs and uses 0. Index 0 is never reported, even when the definition
		// has no exchanges.
		if (b.currentExchangeId >= b.definition.NAvailableResourceExchanges && b.currentExchangeId != 0)
		{
			Debug.LogError($"{b.definition.name} requiring as exchange id {b.currentExchangeId} but at most has {b.definition.NAvailableResourceExchanges}. " +
				$"Forcing to 0");
			b.currentExchangeId = 0;
		}

		b.ForceProductionExchange(b.currentExchangeId);
		b.CurrentProductionStage = CurrentProductionStage;

		b.blockedProduction = blockedProduction;
		b.halvedProduction = halvedProduction;
		b.allPipsBlocked = allPipsBlocked;

		// k counts only the special states that were actually added, so saved entries fill the
		// building's states in order even when some fail. For example, with three saved and the
		// second rejected, saved entry 2 fills state 1.
		int k = 0;
		for (int i = 0; i < nSpecialStates; i++)
		{
			var bssd = buildingSpecialStateDatas[i];

			if (b.AddSpecialState(Game.I.specialStatesHandler.GetBSSByDefID(bssd.DefID), loading: true))
				bssd.GetValues(b.GetSpecialState(k++));
			else
				Debug.LogWarning($"Could not add BSS  {bssd.DefID}");
		}

		if (actionBuildingDefID > 0)
			b.actionBuildingDef = DefinitionsHelper.GetDefinitionByID<BuildingDefinition>(actionBuildingDefID);

		var asDwelling = b as BuildingDwelling;
		if (asDwelling != null)
		{
			asDwelling._hungerTurnsCount = _hungerTurnsCount;
			asDwelling.SetCurrentGenerationStep(_currentTotalGenerationStep);
		}

		b.saveData = saveData;
		// Fix 1HP ruins
		if (buildingState != BuildingState.Ruins)
		{
			// A non-ruined building saved with 0 hit points comes back with 1; ruins keep whatever
			// value was saved.
			b.saveData.CurrentHitPoints = Mathf.Max(b.saveData.CurrentHitPoints, 1);
		}

		// Placement uses the offsets from the restored save data, after the hit point adjustment.
		b.Terrain.RepositionBuilding(b, b.definition, saveData.placeOffX, saveData.placeOffY, loading: true);

		b.RefreshPostLoad();
	}

	public void Save()
	{
		// Keys take the form prefix + id + suffix, for example "bd5terr" for building 5; Load must
		// read the same suffixes.
		SS.SetInt($"{prefix}{buildingId}terr", terrainId);
		SS.SetInt($"{prefix}{buildingId}stat", (int)buildingState);
		workerUIDs.Save();
		SS.SetInt($"{prefix}{buildingId}inp", inputCreatureId);
		SS.SetInt($"{prefix}{buildingId}prost", CurrentProductionStage);
		SS.SetInt($"{prefix}{buildingId}buist", CurrentBuildingStage);
		SS.SetInt($"{prefix}{buildingId}tarst", TargetBuildingStage);
		SS.SetBool($"{prefix}{buildingId}act", _activated);
		SS.SetBool($"{prefix}{buildingId}want", _weWantThisActivated);
		SS.SetBool($"{prefix}{buildingId}was", _wasActivatedLastTurn);
		SS.SetInt($"{prefix}{buildingId}ex", currentProductionExchangeIndex);

		SS.SetBool($"{prefix}{buildingId}blo", blockedProduction);
		SS.SetBool($"{prefix}{buildingId}hal", halvedProduction);
		SS.SetBool($"{prefix}{buildingId}blop", allPipsBlocked);

		SS.SetInt($"{prefix}{buildingId}nss", nSpecialStates);
		// Each special state writes its own entries.
		foreach (var bssd in buildingSpecialStateDatas)
			bssd.Save();

		SS.SetInt($"{prefix}{buildingId}hun", _hungerTurnsCount);
		SS.SetInt($"{prefix}{buildingId}gen", _currentTotalGenerationStep);

		SS.SetInt($"{prefix}{buildingId}upg", actionBuildingDefID);
		// Placement offsets, hit points and the placed-inside and target UID arrays all travel
		// inside this serialized object.
		SS.SetSerialized($"{prefix}{buildingId}SD", saveData);

		SS.SetString($"{prefix}{buildingId}DT", dynamicTraits.JSON);
	}

	public void Load()
	{
		terrainId = SS.GetInt($"{prefix}{buildingId}terr");
		buildingState = (BuildingState)SS.GetInt($"{prefix}{buildingId}stat");
		workerUIDs.Load();
		inputCreatureId = SS.GetInt($"{prefix}{buildingId}inp");
		CurrentProductionStage = SS.GetInt($"{prefix}{buildingId}prost");
		CurrentBuildingStage = SS.GetInt($"{prefix}{buildingId}buist");
		TargetBuildingStage = SS.GetInt($"{prefix}{buildingId}tarst");
		_activated = SS.GetBool($"{prefix}{buildingId}act");
		_weWantThisActivated = SS.GetBool($"{prefix}{buildingId}want");
		_wasActivatedLastTurn = SS.GetBool($"{prefix}{buildingId}was");
		currentProductionExchangeIndex = SS.GetInt($"{prefix}{buildingId}ex");

		blockedProduction = SS.GetBool($"{prefix}{buildingId}blo");
		halvedProduction = SS.GetBool($"{prefix}{buildingId}hal");
		allPipsBlocked = SS.GetBool($"{prefix}{buildingId}blop");

		// Missing keys default to 0, so a save without special states or dwelling counters still
		// loads.
		nSpecialStates = SS.GetInt($"{prefix}{buildingId}nss", 0);
		// An entry is created for every index before any of them loads, matching the construction
		// in SetValues.
		buildingSpecialStateDatas = new BuildingSpecialStateData[nSpecialStates];
		for (int i = 0; i < nSpecialStates; i++)
			buildingSpecialStateDatas[i] = new BuildingSpecialStateData(buildingId, i);
		foreach (var bssd in buildingSpecialStateDatas)
			bssd.Load();

		_hungerTurnsCount = SS.GetInt($"{prefix}{buildingId}hun", 0);
		_currentTotalGenerationStep = SS.GetInt($"{prefix}{buildingId}gen", 0);
		actionBuildingDefID = SS.GetInt($"{prefix}{buildingId}upg", 0);
		saveData = SS.GetSerializedOrNew<BuildingSaveData>($"{prefix}{buildingId}SD");
		dynamicTraits.JSON = SS.GetString($"{prefix}{buildingId}DT", "");
	}

	/// <summary>
	/// Debug listing of the main fields, one per line, followed by each special state.
	/// </summary>
	public override string ToString()
	{
		string result = "";

		result += $"\nDefId {saveData.DefID}";
		result += $"\nTerrainId {terrainId}";
		result += $"\nActivated {_activated}";
		result += $"\nWanted active {_weWantThisActivated}";
		result += $"\nCurrent Production Exchange Index {currentProductionExchangeIndex}";
		result += $"\nBuilding creatureState {buildingState}";
		foreach (var bssd in buildingSpecialStateDatas)
			result += "\n" + bssd;

		return result;
	}
}
