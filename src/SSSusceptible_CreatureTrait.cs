// Makes the target creature special state more likely
public class SSSusceptible_CreatureTrait : CreatureTrait
{
    public int probabilityBonus = -1;

    public override int Value => probabilityBonus;
    public override int ProbabilityBonus => probabilityBonus;
    public override string EffectName => "sssusceptible";
    /// <summary>
    /// Takes the targeted state from the parameters through TargetDefRef rather than from a field,
    /// and a null state never matches.
    /// </summary>
    public override bool IsSusceptibleToSS(GameElementDefinition ssDef, int[] pars) => ssDef != null && TargetDefRef(pars).GED == ssDef;
    /// <summary>
    /// Returns the trait level as the modifier when the state matches, and zero otherwise.
    /// </summary>
    public override int SSModifier(GameElementDefinition ssDef, int[] pars) => IsSusceptibleToSS(ssDef, pars) ? Level(pars) : 0;
}
