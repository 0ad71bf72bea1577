public class TrainTime_BuildingTrait : BuildingTrait
{
}
