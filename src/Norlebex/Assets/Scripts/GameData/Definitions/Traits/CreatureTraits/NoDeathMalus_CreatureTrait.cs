public class NoDeathMalus_CreatureTrait : CreatureTrait
{
}
