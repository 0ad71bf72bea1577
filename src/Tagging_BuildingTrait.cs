// A tag of buildings (tagName), with a number when it counts something
public class Tagging_BuildingTrait : BuildingTrait
{
    public int CustomNumber;

    public override int Value => CustomNumber;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "tag_" + tagName;
}
