public class SkilledInBuilding_CreatureTrait : CreatureTrait
{
}
