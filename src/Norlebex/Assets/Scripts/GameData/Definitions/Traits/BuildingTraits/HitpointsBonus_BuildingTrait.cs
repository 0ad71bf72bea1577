public class HitpointsBonus_BuildingTrait : BuildingTrait
{
}
