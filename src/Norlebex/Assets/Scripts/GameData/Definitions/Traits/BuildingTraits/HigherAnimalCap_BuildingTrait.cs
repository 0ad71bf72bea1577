public class HigherAnimalCap_BuildingTrait : BuildingTrait
{
}
