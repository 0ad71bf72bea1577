public class IncreasingScale_BuildingTrait : BuildingTrait
{
}
