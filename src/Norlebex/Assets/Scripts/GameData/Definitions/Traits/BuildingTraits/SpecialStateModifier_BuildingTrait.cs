public class SpecialStateModifier_BuildingTrait : BuildingTrait
{
}
