/*
 * Measures each possible target's minimum distance to buildings matching closestBuildingFilters
 * through EventSelectorHelper, keeps those at the smallest distance, and passes both lists to
 * SelectNumberGeneric.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Selects buildings, the closest ones to a building matching closestBuildingFilters first
/// </summary>
public class ClosestToBuildingBuildingEventSelector : BuildingEventSelector
{
    public BuildingSelectionFilters closestBuildingFilters = new BuildingSelectionFilters();

    public override List<Building> Select(bool checkOnly)
    {
        List<Building> buildings = new List<Building>(GetPossibleTargets());
        Dictionary<Building, int> distances = buildings.ToDictionary(b => b, b => EventSelectorHelper.GetMinimumDistanceFromBuilding(b, closestBuildingFilters));
        // With no targets the minimum is 0 and the closest list is empty. Example: distances 2, 5
        // and 2 give min 2, so the first and third buildings are closest.
        int min = distances.Count == 0 ? 0 : distances.Values.Min();
        List<Building> closest = buildings.FindAll(b => distances[b] == min);
        return EventSelectorHelper.SelectNumberGeneric(buildings, this, closest);
    }
}
