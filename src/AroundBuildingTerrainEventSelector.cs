/*
 * Picks terrain targets clustered around one building. It filters every building, chooses one at
 * random as the focus, gathers the cells within localRadius of its cell, converts them to terrains
 * and filters those. Select then narrows the candidates through the shared count rules with a
 * chain range of 1.
 */
using System.Collections.Generic;


public class AroundBuildingTerrainEventSelector : TerrainEventSelector
{
    public BuildingSelectionFilters focusBuildingSelectionFilters = new BuildingSelectionFilters();
    [UnityEngine.Header("Focus")]
    public int localRadius = 1;
    public bool selfToo = true;
    [System.NonSerialized] public UnityEngine.Vector3 midPosition; // where the last selection is centred

    private List<Building> GetFocusBuildings()
    {
        List<Building> buildings = Game.I.buildingsHandler.AllBuildings();
        buildings = focusBuildingSelectionFilters.ApplyFilters(buildings);
        return buildings;
    }

    public override List<MapTerrain> GetPossibleTargets()
    {
        List<MapTerrain> selectedTerrains = new List<MapTerrain>();
        List<Building> focusBuildings = GetFocusBuildings();
        if (focusBuildings.Count == 0)
        {
            return selectedTerrains;
        }

        // The focus is chosen at random, and midPosition is only overwritten after the empty
        // check, so an empty filter result leaves the previous centre in place.
        Building focus = focusBuildings.ChooseOne();
        midPosition = focus.Terrain.transform.position;
        List<Cell> list = EventSelectorHelper.SelectAroundCell(focus.Terrain.cell, localRadius, selfToo);
        if (list.Count == 0)
        {
            return selectedTerrains;
        }

        List<MapTerrain> terrains = EventSelectorHelper.CellsToTerrains(list);
        terrains = terrainSelectionFilters.ApplyFilters(terrains);
        return terrains;
    }

    public override List<MapTerrain> Select(bool checkOnly)
    {
        return EventSelectorHelper.SelectNumber(GetPossibleTargets(), this, 1);
    }
}
