public class StorageModifier_BuildingTrait : BuildingTrait
{
}
