/*
 * Computes each possible target's minimum distance to terrains matching closestTerrainFilters,
 * collects every building tied at the smallest distance, and hands all targets plus that tied
 * group to SelectNumberGeneric.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Selects buildings, the closest ones to a terrain matching closestTerrainFilters first
/// </summary>
public class ClosestToTerrainBuildingEventSelector : BuildingEventSelector
{
    public TerrainSelectionFilters closestTerrainFilters = new TerrainSelectionFilters();

    public override List<Building> Select(bool checkOnly)
    {
        List<Building> buildings = new List<Building>(GetPossibleTargets());
        Dictionary<Building, int> distances = buildings.ToDictionary(b => b, b => EventSelectorHelper.GetMinimumDistanceFromTerrains(b, closestTerrainFilters));
        // Min would throw on an empty sequence, so no targets gives 0. Example: distances 1, 1 and
        // 4 give min 1, so two buildings are closest.
        int min = distances.Count == 0 ? 0 : distances.Values.Min();
        List<Building> closest = buildings.FindAll(b => distances[b] == min);
        return EventSelectorHelper.SelectNumberGeneric(buildings, this, closest);
    }
}
