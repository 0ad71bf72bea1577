// Raises the number of animals a terrain holds
public class HigherAnimalCap_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "higheranimalcap";
}
