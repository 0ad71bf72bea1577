// Removes the terrains of the filters where it is built
public class RemoveTerrain_BuildingTrait : BuildingTrait
{
    public TerrainSelectionFilters terrainFilters;

    public override bool isMasked => true;
    public override string EffectName => "removeterrain";
    protected override string TargetName(int[] pars) => terrainFilters.GetPrettyName();
    protected override bool MatchesCondition(MapTerrain terrain) => terrain != null && terrainFilters.MatchesFilters(terrain);
}
