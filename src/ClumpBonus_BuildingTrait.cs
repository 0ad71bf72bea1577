// Elder bonus to the output of buildings
public class ClumpBonus_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "clumpbonus";
}
