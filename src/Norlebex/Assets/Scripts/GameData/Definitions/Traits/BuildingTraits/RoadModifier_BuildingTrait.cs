public class RoadModifier_BuildingTrait : BuildingTrait
{
}
