// Adds hitpoints to the building
public class HitpointsBonus_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "hitpoints";
}
