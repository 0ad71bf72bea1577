public class CropRefill_BuildingTrait : BuildingTrait
{
}
