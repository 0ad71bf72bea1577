public class Duration_CSSTrait : CreatureTrait
{
}
