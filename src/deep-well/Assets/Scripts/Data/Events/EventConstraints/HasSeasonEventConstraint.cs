/// <summary>
/// Valid while the season that YearController derives from the current absolute day equals season;
/// any other season fails.
/// </summary>
public class HasSeasonEventConstraint : EventConstraint
{
    public Season season;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        if (YearController.SeasonFromAbsDay(Game.CurrentDay) == season) return true;
        errorStr = "Season is not " + season;
        return false;
    }
}
