// Hosts creatures of the filters (value: how many)
public class CreatureWelcoming_BuildingTrait : BuildingTrait
{
    public CreatureSelectionFilters creatureFilters;
    public int value;

    /// <summary>
    /// Value is the configured count of creatures this building hosts.
    /// </summary>
    public override int Value => value;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "welcomescreature";
    protected override string TargetName(int[] pars) => creatureFilters.GetPrettyName();
    /// <summary>
    /// A creature may dwell here only when creatureFilters matches it.
    /// </summary>
    public override bool CanAcceptDweller(Creature c) => creatureFilters.MatchesFilters(c);
}
