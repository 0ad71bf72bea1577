// Lowers the damage the building takes
public class DamageModifier_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "damageresistance";
}
