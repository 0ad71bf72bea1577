public class DamageModifier_BuildingTrait : BuildingTrait
{
}
