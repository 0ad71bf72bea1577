public class Refills_BuildingTrait : BuildingTrait
{
}
