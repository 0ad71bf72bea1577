// Makes a building special state more (susceptible) or less (resistant) likely around the building
public class SpecialStateModifier_BuildingTrait : BuildingTrait
{
    /// <summary>
    /// The special state definition that this trait makes more or less likely.
    /// </summary>
    public BuildingSpecialStateDefinition bssDef;
    /// <summary>
    /// The sign sets the direction. A positive value makes the trait a susceptibility, and zero or
    /// a negative value makes it a resistance, through Susceptible and EffectName.
    /// </summary>
    public int probabilityBonus = 1;

    public bool Susceptible => probabilityBonus > 0;
    public override int Value => probabilityBonus;
    public override int ProbabilityBonus => probabilityBonus;
    public override string EffectName => Susceptible ? "sssusceptible" : "ssresistance";
    protected override string TargetName(int[] pars) => bssDef.GetPrettyName();
    public override bool IsSusceptibleToSS(GameElementDefinition ssDef, int[] pars) => Susceptible && ssDef == bssDef;
    /// <summary>
    /// Only bssDef gets the bonus. For example, with probabilityBonus -2, bssDef's modifier is -2
    /// and every other state's modifier is 0.
    /// </summary>
    public override int SSModifier(GameElementDefinition ssDef, int[] pars) => ssDef == bssDef ? probabilityBonus : 0;
}
