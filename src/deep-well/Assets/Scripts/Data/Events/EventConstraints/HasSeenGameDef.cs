/// <summary>
/// Valid once the definition (a special state...) has been seen in this game
/// </summary>
public class HasSeenGameDef : EventConstraint
{
    public GameElementDefinition GDef;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (GDef.IsSeenThisGame()) return true;
        errorStr = GDef.name + " not seen yet";
        return false;
    }
}
