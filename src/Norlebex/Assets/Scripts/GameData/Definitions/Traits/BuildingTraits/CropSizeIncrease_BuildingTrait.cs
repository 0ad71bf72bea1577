public class CropSizeIncrease_BuildingTrait : BuildingTrait
{
}
