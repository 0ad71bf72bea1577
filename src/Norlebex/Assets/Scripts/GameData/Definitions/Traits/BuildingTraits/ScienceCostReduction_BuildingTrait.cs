public class ScienceCostReduction_BuildingTrait : BuildingTrait
{
}
