// Hosts pips of the filters (value: how many)
public class PipWelcoming_BuildingTrait : BuildingTrait
{
    public PipSelectionFilters pipFilters;
    public int value;

    public override int Value => value;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "welcomespip";
    /// <summary>
    /// The target name comes from the pip filters, not the parameters.
    /// </summary>
    protected override string TargetName(int[] pars) => pipFilters.GetPrettyName();
    /// <summary>
    /// Only pips passing the filters are accepted; any other creature is refused.
    /// </summary>
    public override bool CanAcceptDweller(Creature c) => c is Pipo p && pipFilters.MatchesFilter(p);
}
