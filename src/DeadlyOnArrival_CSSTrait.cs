// The creature special state kills on arrival
public class DeadlyOnArrival_CSSTrait : ParameterizableTraitDefinition
{
    public int bonus;

    public override int Value => bonus;
    public override GameDefinitionType AssignedToType { get => GameDefinitionType.CSSDefinition; }
    public override string EffectName => "deadlyonarrival";
}
