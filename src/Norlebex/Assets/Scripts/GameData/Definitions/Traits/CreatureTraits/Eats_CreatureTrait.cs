public class Eats_CreatureTrait : CreatureTrait
{
}
