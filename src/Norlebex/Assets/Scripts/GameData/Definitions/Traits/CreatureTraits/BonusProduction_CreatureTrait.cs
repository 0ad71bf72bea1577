public class BonusProduction_CreatureTrait : CreatureTrait
{
}
