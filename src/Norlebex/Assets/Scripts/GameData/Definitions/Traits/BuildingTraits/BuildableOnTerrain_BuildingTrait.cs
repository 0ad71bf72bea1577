public class BuildableOnTerrain_BuildingTrait : BuildingTrait
{
}
