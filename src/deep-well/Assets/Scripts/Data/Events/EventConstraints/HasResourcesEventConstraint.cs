/// <summary>
/// Valid when the resources handler's total for resType is at least resValue: with resValue 10, a
/// total of 10 passes and 9 fails.
/// </summary>
public class HasResourcesEventConstraint : EventConstraint
{
    public ResourceType resType;
    public int resValue;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (Game.I.resourcesHandler.GetTotalValueFor(resType) >= resValue) return true;
        errorStr = $"Less than {resValue} {resType.name}";
        return false;
    }
}
