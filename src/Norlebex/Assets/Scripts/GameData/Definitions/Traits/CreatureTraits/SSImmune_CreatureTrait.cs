public class SSImmune_CreatureTrait : CreatureTrait
{
}
