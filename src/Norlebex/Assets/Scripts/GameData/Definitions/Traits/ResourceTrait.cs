public class ResourceTrait : ParameterizableTraitDefinition
{
}
