/// <summary>
/// Valid once Definition reports itself unlocked; otherwise the error names the definition that is
/// still locked.
/// </summary>
public class HasUnlockedDefinitionEventConstraint : EventConstraint
{
    public GameElementDefinition Definition;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (Definition.IsUnlocked()) return true;
        errorStr = Definition.name + " not unlocked";
        return false;
    }
}
