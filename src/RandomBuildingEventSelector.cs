using System.Collections.Generic;

/// <summary>
/// Selects random buildings among the filtered ones: those attracting the event first, those repelling it last, never the immune ones
/// </summary>
public class RandomBuildingEventSelector : BuildingEventSelector
{
    public override List<Building> Select(bool checkOnly)
    {
        List<Building> buildings = new List<Building>(GetPossibleTargets());
        List<Building> attracting = new List<Building>();
        FilterWithAttraction(buildings, attracting, out List<Building> repelling, out List<Building> others);
        return EventSelectorHelper.SelectNumber(buildings, this, attracting, others, repelling);
    }
}
