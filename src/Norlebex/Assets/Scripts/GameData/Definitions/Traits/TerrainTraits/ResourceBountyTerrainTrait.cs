public class ResourceBountyTerrainTrait : TerrainTrait
{
}
