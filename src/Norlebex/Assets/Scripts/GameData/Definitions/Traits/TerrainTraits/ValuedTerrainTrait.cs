public class ValuedTerrainTrait : TerrainTrait
{
}
