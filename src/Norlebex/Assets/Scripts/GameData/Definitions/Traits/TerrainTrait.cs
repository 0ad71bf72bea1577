public class TerrainTrait : ParameterizableTraitDefinition
{
}
