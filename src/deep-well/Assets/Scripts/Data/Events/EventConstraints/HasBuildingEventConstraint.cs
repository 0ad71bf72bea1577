/// <summary>
/// Valid if at least one building of the village matches the filters
/// </summary>
public class HasBuildingEventConstraint : EventConstraint
{
    public BuildingSelectionFilters buildingFilters = new BuildingSelectionFilters();

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (buildingFilters.ApplyFilters(Game.I.buildingsHandler.AllBuildings()).Count > 0) return true;
        errorStr = "No building " + buildingFilters.GetPrettyName(true);
        return false;
    }
}
