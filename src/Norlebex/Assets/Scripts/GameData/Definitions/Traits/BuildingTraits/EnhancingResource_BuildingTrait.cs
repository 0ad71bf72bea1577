public class EnhancingResource_BuildingTrait : BuildingTrait
{
}
