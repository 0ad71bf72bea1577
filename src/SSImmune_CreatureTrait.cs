// Blocks the target creature special state (chance by level)
public class SSImmune_CreatureTrait : CreatureTrait
{
    public int probabilityBonus = -1;

    public override bool IsLeveled => true;
    public override int Value => 1;
    public override int ProbabilityBonus => probabilityBonus;
    public override string EffectName => "ssimmune";
    public override bool BlocksSpecialState(GameElementDefinition ssDef, int[] pars) => ssDef != null && TargetDefRef(pars).GED == ssDef;
}
