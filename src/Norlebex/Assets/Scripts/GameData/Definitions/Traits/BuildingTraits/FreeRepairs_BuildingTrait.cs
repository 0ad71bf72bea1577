public class FreeRepairs_BuildingTrait : BuildingTrait
{
}
