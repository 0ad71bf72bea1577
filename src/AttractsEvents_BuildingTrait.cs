// Makes events of a tag come more (or less, when repelling) to the building
public class AttractsEvents_BuildingTrait : BuildingTrait
{
    public EventTrait eventTrait;
    public int probabilityBonus = 1;

    public bool Repelling => probabilityBonus < 0;
    public override int Value => probabilityBonus;
    public override int ProbabilityBonus => probabilityBonus;
    public override bool IsAttractingOrRepelling => true;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => Repelling ? "repels" : "attracts";

    /// <summary>
    /// A target reference in pars takes precedence over the serialized eventTrait.
    /// </summary>
    public override EventTrait ActualEventTrait(int[] pars) => HasTargetDefRef(pars) ? TargetDefRef(pars).GED as EventTrait : eventTrait;
    public override bool AttractsEvent(EventDefinition ev, int[] pars) => !Repelling && ev != null && ev.HasTrait(ActualEventTrait(pars));
    /// <summary>
    /// Repelling needs a negative bonus, so a bonus of zero counts as attracting here.
    /// </summary>
    public override bool RepelsEvent(EventDefinition ev, int[] pars) => Repelling && ev != null && ev.HasTrait(ActualEventTrait(pars));
    /// <summary>
    /// When no tag resolves, the name is empty.
    /// </summary>
    protected override string TargetName(int[] pars) => ActualEventTrait(pars) != null ? ActualEventTrait(pars).GetPrettyName(false) : "";
}
