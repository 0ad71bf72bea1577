/*
 * Saves and restores every building as an array of BuildingData indexed by position, plus four
 * handler-wide flags and extra per-definition data kept in a saved dictionary. SetValues and Save
 * carry data from the live handler to storage. Load and then the GetValues coroutine carry it
 * back, with GetValues rebuilding each building on its tile and spreading the work across frames.
 */
using Cat;
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BuildingHandlerData : AbstractSaveData
{
    public int nBuildings;
    public BuildingData[] buildingsData;

    public bool _aBuildingWasDamaged;
    public bool _aBuildingWasRuined;
    public bool _anExchangeWasSeen;
    public bool _aSpecialStateWasSeen;

    /// <summary>
    /// Stored under "bdsad", and copied from and into the handler's own additionalBuildingDefData.
    /// </summary>
    SavedDict<int, BuildingDefinition.SaveData> additionalBuildingDefData;

    public BuildingHandlerData()
    {
        additionalBuildingDefData = new SavedDict<int, BuildingDefinition.SaveData>("bdsad", saveInBitMask: true);
    }

    public void SetValues(BuildingsHandler controller)
    {
        nBuildings = controller.NExistingBuildings;

        // Each building's position in AllBuildings becomes its BuildingData id, and so part of all
        // its keys; Load recreates ids 0 to nBuildings - 1 the same way.
        buildingsData = new BuildingData[nBuildings];
        var buildings = controller.AllBuildings();
        for (int i = 0; i < nBuildings; i++)
        {
            buildingsData[i] = new BuildingData(i);
            buildingsData[i].SetValues(buildings[i]);
        }

        _aBuildingWasDamaged = controller._aBuildingWasDamaged;
        _aBuildingWasRuined = controller._aBuildingWasRuined;
        _anExchangeWasSeen = controller._anExchangeWasSeen;
        _aSpecialStateWasSeen = controller._aSpecialStateWasSeen;

        additionalBuildingDefData.SetValues(controller.additionalBuildingDefData);
    }

    /// <summary>
    /// An entry that cannot be restored is logged and skipped, while the remaining entries keep
    /// loading.
    /// </summary>
    public IEnumerator GetValues(BuildingsHandler controller)
    {
        for (int i = 0; i < nBuildings; i++)
        {
            var bData = buildingsData[i];
            // A zero definition ID cannot be built, so the entry is skipped.
            if (bData.saveData.DefID == 0)
            {
                Cat.Debug.LogError("Building had def ID zero. Cannot load it");
                continue;
            }

            if (buildingsData[i].BuildingState == BuildingState.Planned || buildingsData[i].BuildingState == BuildingState.Planning)
            {
                Debug.LogError($"Somehow, a Building with id {bData.saveData.DefID} has been saved while planning/planned");
                continue;
            }

            // Checked before building, so when two entries share a tile, the first one loaded
            // keeps it.
            if (Game.I.mapController.GetTerrain(buildingsData[i].terrainId).HasBuilding())
            {
                Debug.LogError("How did you place two buildings on the same tile???");
                continue;
            }

            // Builds the bare building on its tile first; GetValues then fills in its state.
            Building building = controller.InstantBuildBuildingForLoading(bData.terrainId, bData.saveData.DefID);

            if (building == null)
            {
                Cat.Debug.LogError($"Building with id {bData.saveData.DefID} unavailable. Could not load it");
                continue;
            }

            buildingsData[i].GetValues(building);
            // Yields only when the frame check reports that time is up, so large maps load over
            // several frames instead of one.
            if (Game.I.mapController.CheckFrameElapsed())
                yield return null;
        }

        // Flags and definition data are restored only after the loop, so they take effect only if
        // the coroutine runs to the end.
        controller._aBuildingWasDamaged = _aBuildingWasDamaged;
        controller._aBuildingWasRuined = _aBuildingWasRuined;
        controller._anExchangeWasSeen = _anExchangeWasSeen;
        controller._aSpecialStateWasSeen = _aSpecialStateWasSeen;

        additionalBuildingDefData.GetValues(controller.additionalBuildingDefData);


    }

    public void Save()
    {
        // The count is written first so Load knows how many entries to read.
        SS.SetInt("building_number", nBuildings);
        foreach (var bd in buildingsData)
            bd.Save();

        SS.SetBool("_aBuildingWasDamaged", _aBuildingWasDamaged);
        SS.SetBool("_aBuildingWasRuined", _aBuildingWasRuined);
        SS.SetBool("_anExchangeWasSeen", _anExchangeWasSeen);
        SS.SetBool("_aSpecialStateWasSeen", _aSpecialStateWasSeen);
        additionalBuildingDefData.Save();
    }

    public void Load()
    {
        nBuildings = SS.GetInt("building_number");
        buildingsData = new BuildingData[nBuildings];

        for (int i = 0; i < nBuildings; i++)
            buildingsData[i] = new BuildingData(i);
        foreach (var bd in buildingsData)
            bd.Load();

        // Missing flags read as false.
        _aBuildingWasDamaged = SS.GetBool("_aBuildingWasDamaged", false);
        _aBuildingWasRuined = SS.GetBool("_aBuildingWasRuined", false);
        _anExchangeWasSeen = SS.GetBool("_anExchangeWasSeen", false);
        _aSpecialStateWasSeen = SS.GetBool("_aSpecialStateWasSeen", false);

        additionalBuildingDefData.Load();
    }

    public override string ToString()
    {
        string result = "";
        foreach (var bd in buildingsData)
            result += "\n" + bd;

        return result;
    }
}
