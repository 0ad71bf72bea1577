// Makes the events of the target tag come more (or less) to its carrier
public class AttractsEvent_AnyTrait : CreatureTrait
{
    public int probabilityBonus = 1;

    public override int Value => probabilityBonus;
    public override int ProbabilityBonus => probabilityBonus;
    public override bool IsAttractingOrRepelling => true;
    public override string EffectName => probabilityBonus < 0 ? "repels" : "attracts";

    /// <summary>
    /// The event tag is the target of the reference in pars; a target that is not an EventTrait
    /// gives null.
    /// </summary>
    public override EventTrait ActualEventTrait(int[] pars) => TargetDefRef(pars).GED as EventTrait;
    /// <summary>
    /// A positive bonus attracts and a negative one repels, so a bonus of zero does neither.
    /// </summary>
    public override bool AttractsEvent(EventDefinition ev, int[] pars) => probabilityBonus > 0 && ev != null && ev.HasTrait(ActualEventTrait(pars));
    public override bool RepelsEvent(EventDefinition ev, int[] pars) => probabilityBonus < 0 && ev != null && ev.HasTrait(ActualEventTrait(pars));
}
