/// <summary>
/// Valid once the research handler has knowledge of BuildingDef; otherwise the error names that
/// building.
/// </summary>
public class HasResearchedBuilding : EventConstraint
{
    public BuildingDefinition BuildingDef;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (Game.I.researchHandler.HasKnowledgeOf(BuildingDef)) return true;
        errorStr = BuildingDef.name + " not researched";
        return false;
    }
}
