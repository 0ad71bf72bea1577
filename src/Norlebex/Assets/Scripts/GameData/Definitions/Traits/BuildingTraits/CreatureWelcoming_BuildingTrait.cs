public class CreatureWelcoming_BuildingTrait : BuildingTrait
{
}
