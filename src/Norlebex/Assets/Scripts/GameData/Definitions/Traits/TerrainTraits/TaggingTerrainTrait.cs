public class TaggingTerrainTrait : TerrainTrait
{
}
