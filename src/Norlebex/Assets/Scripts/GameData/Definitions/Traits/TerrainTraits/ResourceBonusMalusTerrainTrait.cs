public class ResourceBonusMalusTerrainTrait : TerrainTrait
{
}
