// Global: switches on one of the coded logics named by ParametericLogicID; its amount is what GTH.ValueFromGlobalTrait sums
public class ParametricLogic_BuildingTrait : BuildingTrait
{
    public ParametericLogicID logicID;
    public int amount = 1;

    public override int Value => amount;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "logic_" + logicID.ToString().ToLower();
}
