// Counts as skilled in the buildings of the filters
public class SkilledInBuilding_CreatureTrait : CreatureTrait
{
    public BuildingSelectionFilters AddedSkilled;

    public override bool IsLeveled => true;
    public override int Value => 1;
    public override string EffectName => "skilledin";
    protected override string TargetName(int[] pars) => AddedSkilled.GetPrettyName();
}
