// Global: lowers the science cost of research
public class ScienceCostReduction_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "sciencecost";
}
