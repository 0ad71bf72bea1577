// Where a building can stand: the terrains its filters accept, and the pavement (task) it needs
public class BuildableOnTerrain_BuildingTrait : BuildingTrait
{
    public TerrainSelectionFilters terrainFilters;
    public BuildingDefinition Task;
    public TerrainDefinition Pavement;

    public override bool isMasked => true;
    public override bool AffectsTerrainSelection => true;
    public override bool ShowWrongTiles => true;
    public override string EffectName => "buildable";
    protected override string TargetName(int[] pars) => terrainFilters.GetPrettyName();

    /// <summary>
    /// Checks only the terrain filters. A null terrain is rejected before the filters run, and the
    /// pavement requirement is not applied.
    /// </summary>
    public bool CanBuildOn_IgnorePavements(MapTerrain terrain)
    {
        return terrain != null && terrainFilters.MatchesFilters(terrain);
    }

    /// <summary>
    /// Passes when the filters accept the terrain and either no pavement is set, or the pavement is
    /// the terrain's own definition or one of its additional definitions.
    /// </summary>
    public override bool CanBuildOn(MapTerrain terrain)
    {
        if (!CanBuildOn_IgnorePavements(terrain)) return false;
        return Pavement == null || terrain.Definition == Pavement || terrain.additionalDefinitions.Contains(Pavement);
    }

    protected override bool MatchesCondition(MapTerrain terrain) => CanBuildOn(terrain);
}
