// Blocks a building special state
public class SSImmunity_BuildingTrait : BuildingTrait
{
    public BuildingSpecialStateDefinition bssDef;
    public int probabilityBonus = -1;

    public override int Value => probabilityBonus;
    public override int ProbabilityBonus => probabilityBonus;
    public override string EffectName => "ssimmunity";
    /// <summary>
    /// Reads the target name from bssDef, so bssDef must be set before this is asked for.
    /// </summary>
    protected override string TargetName(int[] pars) => bssDef.GetPrettyName();
    /// <summary>
    /// A null state is never blocked, and bssDef is the only state that is.
    /// </summary>
    public override bool BlocksSpecialState(GameElementDefinition ssDef, int[] pars) => ssDef != null && ssDef == bssDef;
}
