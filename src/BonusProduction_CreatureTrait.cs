// Works the resources of the filters as if skilled at SkillLevel
public class BonusProduction_CreatureTrait : CreatureTrait
{
    public ResourceSelectionFilters AddedSkilled;
    public int SkillLevel = 1;

    public override int Value => SkillLevel;
    public override string EffectName => "bonusproduction";
    protected override string TargetName(int[] pars) => AddedSkilled.GetPrettyName(false);
}
