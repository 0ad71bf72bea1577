public class RemoveTerrain_BuildingTrait : BuildingTrait
{
}
