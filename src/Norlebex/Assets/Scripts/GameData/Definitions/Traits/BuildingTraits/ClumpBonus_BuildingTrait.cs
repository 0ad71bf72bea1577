public class ClumpBonus_BuildingTrait : BuildingTrait
{
}
