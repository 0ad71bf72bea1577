public class CuresCreatures_BuildingTrait : BuildingTrait
{
}
