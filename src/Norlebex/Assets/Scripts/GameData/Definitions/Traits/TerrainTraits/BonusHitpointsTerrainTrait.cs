public class BonusHitpointsTerrainTrait : TerrainTrait
{
}
