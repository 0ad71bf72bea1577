public class BuildTime_BuildingTrait : BuildingTrait
{
}
