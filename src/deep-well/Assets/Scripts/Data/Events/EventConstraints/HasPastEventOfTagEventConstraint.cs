/// <summary>
/// Valid if an event with the trait already happened (or, without mustHaveIt, if none did)
/// </summary>
public class HasPastEventOfTagEventConstraint : EventConstraint
{
    public EventTrait eventTrait;
    public bool mustHaveIt;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        bool found = Game.I.eventController.GetPastEvents().Exists(e => e != null && e.HasTrait(eventTrait));
        if (found != mustHaveIt) errorStr = (mustHaveIt ? "No past event with " : "Already a past event with ") + eventTrait.name;
        return found == mustHaveIt;
    }
}
