// Raises a scale each turn while the building stands
public class IncreasingScale_BuildingTrait : BuildingTrait
{
    public ScaleDefinition targetScale;
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "increasingscale";
    protected override string TargetName(int[] pars) => targetScale.GetPrettyName();
}
