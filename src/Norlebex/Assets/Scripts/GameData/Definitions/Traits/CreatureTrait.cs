public class CreatureTrait : ParameterizableTraitDefinition
{
}
