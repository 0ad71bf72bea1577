// Production of the resources of the filters on this terrain gets a bonus (or malus)
public class ResourceBonusMalusTerrainTrait : TerrainTrait
{
    public ResourceSelectionFilters resourceFilters;
    public int bonus;

    public override int Value => bonus;
    public override string EffectName => bonus < 0 ? "resourcemalus" : "resourcebonus";
    protected override string TargetName(int[] pars) => resourceFilters.GetPrettyName(false);
}
