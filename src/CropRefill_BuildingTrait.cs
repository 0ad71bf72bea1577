// Global: food fields refill
public class CropRefill_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    /// <summary>
    /// Value exposes bonus, which is 1 unless set in the inspector.
    /// </summary>
    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "croprefill";
}
