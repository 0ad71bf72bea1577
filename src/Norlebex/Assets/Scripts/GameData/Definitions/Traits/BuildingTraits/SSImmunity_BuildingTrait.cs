public class SSImmunity_BuildingTrait : BuildingTrait
{
}
