public class Tagging_BuildingTrait : BuildingTrait
{
}
