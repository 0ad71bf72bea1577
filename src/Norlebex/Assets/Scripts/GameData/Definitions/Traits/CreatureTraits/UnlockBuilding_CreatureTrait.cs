public class UnlockBuilding_CreatureTrait : CreatureTrait
{
}
