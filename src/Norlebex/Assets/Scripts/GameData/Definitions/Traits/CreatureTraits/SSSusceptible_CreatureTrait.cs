public class SSSusceptible_CreatureTrait : CreatureTrait
{
}
