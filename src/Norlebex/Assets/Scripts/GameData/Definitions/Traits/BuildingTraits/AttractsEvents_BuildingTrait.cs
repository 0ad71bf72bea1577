public class AttractsEvents_BuildingTrait : BuildingTrait
{
}
