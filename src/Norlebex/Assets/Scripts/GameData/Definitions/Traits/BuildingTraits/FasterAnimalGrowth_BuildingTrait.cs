public class FasterAnimalGrowth_BuildingTrait : BuildingTrait
{
}
