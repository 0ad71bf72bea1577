// Gives the building a work action of its own
public class CustomAction_BuildingTrait : BuildingTrait
{
    public WorkAction Action;

    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "customaction";
    protected override string TargetName(int[] pars) => Action.ToString();
}
