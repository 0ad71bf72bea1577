public class LabelTraitDefinition : ParameterizableTraitDefinition
{
}
