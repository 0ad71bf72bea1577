public class CustomAction_BuildingTrait : BuildingTrait
{
}
