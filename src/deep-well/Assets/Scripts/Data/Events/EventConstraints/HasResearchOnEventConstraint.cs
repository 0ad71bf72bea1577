/// <summary>
/// Valid while a building is being researched
/// </summary>
public class HasResearchOnEventConstraint : EventConstraint
{
    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (Game.I.researchHandler.IsCurrentlyResearchingSomething()) return true;
        errorStr = "Nothing is being researched";
        return false;
    }
}
