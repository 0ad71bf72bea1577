// Produces X for each creature placed inside
public class ProducesX_BuildingTrait : BuildingTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override bool VisualizedOnTerrain => false;
    public override bool ChangesOutputValues => true;
    public override string EffectName => "producesx";
}
