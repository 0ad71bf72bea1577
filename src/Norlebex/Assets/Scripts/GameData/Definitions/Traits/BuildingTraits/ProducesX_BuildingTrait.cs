public class ProducesX_BuildingTrait : BuildingTrait
{
}
