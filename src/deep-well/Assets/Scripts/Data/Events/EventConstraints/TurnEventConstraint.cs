/// <summary>
/// Valid while the current turn is within [minTurn, maxTurn] (maxTurn below 0: no upper bound)
/// </summary>
public class TurnEventConstraint : EventConstraint
{
    public int minTurn;
    public int maxTurn = -1;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        int turn = Game.CurrentTurn;
        if (turn >= minTurn && (maxTurn < 0 || turn <= maxTurn)) return true;
        errorStr = $"Turn {turn} out of [{minTurn}, {maxTurn}]";
        return false;
    }
}
