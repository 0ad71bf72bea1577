public class PipWelcoming_BuildingTrait : BuildingTrait
{
}
