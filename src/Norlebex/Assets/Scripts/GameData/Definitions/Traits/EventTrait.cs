public class EventTrait : ParameterizableTraitDefinition
{
}
