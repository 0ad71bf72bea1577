// Adds a bonus to the output of the resources of the filters
public class EnhancingResource_BuildingTrait : BuildingTrait
{
    public ResourceSelectionFilters resourceFilters;
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override bool ChangesOutputValues => true;
    /// <summary>
    /// The feedback and balance ceilings both equal the configured bonus.
    /// </summary>
    public override int MaxOutputBonusForFeedback => bonus;
    public override int MaxOutputBonusForBalance => bonus;
    public override string EffectName => "enhancing";
    protected override string TargetName(int[] pars) => resourceFilters.GetPrettyName(false);

    public override float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain, out bool matched, int parameter, int[] parameters)
    {
        // Only a non-null resource passing resourceFilters matches; matched outputs gain the
        // parameter and the rest pass through unchanged.
        matched = resType != null && resourceFilters.MatchesFilters(resType);
        // Example: value 4 with parameter 1 becomes 5.
        return matched ? value + parameter : value;
    }
}
