public class ConnectedWithPavement_BuildingTrait : BuildingTrait
{
}
