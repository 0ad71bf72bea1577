// Changes the turns a creature special state lasts
public class Duration_CSSTrait : ParameterizableTraitDefinition
{
    public int bonus;

    public override int Value => bonus;
    public override GameDefinitionType AssignedToType { get => GameDefinitionType.CSSDefinition; }
    public override string EffectName => "duration";
}
