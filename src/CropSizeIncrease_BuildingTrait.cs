// Raises the size of crops (depletion cap)
public class CropSizeIncrease_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "cropsize";
}
