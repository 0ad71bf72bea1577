/// <summary>
/// Valid while an ongoing (continuous) event carries one of the traits
/// </summary>
public class HasActiveTagEventConstraint : EventConstraint
{
    public EventTrait[] anyActiveEventTraits;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        foreach (EventTrait trait in anyActiveEventTraits)
        {
            if (Game.I.eventController.TraitIsInActiveContinuousEvents(trait)) return true;
        }
        errorStr = "No active event with the required traits";
        return false;
    }
}
