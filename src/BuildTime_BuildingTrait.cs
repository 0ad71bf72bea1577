// Changes the turns needed to build (negative: faster)
public class BuildTime_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "buildtime";
}
