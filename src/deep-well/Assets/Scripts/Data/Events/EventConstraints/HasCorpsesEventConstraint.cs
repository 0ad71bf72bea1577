/// <summary>
/// Valid if the village has at least this number of dead pips whose bodies stayed
/// </summary>
public class HasCorpsesEventConstraint : EventConstraint
{
    public int number;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (Game.I.pipsHandler.HasAtLeastNDeadPips(number, DeathType.Death)) return true;
        errorStr = $"Less than {number} corpses";
        return false;
    }
}
