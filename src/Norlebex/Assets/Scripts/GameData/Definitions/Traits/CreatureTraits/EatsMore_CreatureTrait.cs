public class EatsMore_CreatureTrait : CreatureTrait
{
}
