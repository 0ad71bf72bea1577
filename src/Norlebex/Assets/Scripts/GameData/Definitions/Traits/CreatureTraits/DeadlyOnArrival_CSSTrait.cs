public class DeadlyOnArrival_CSSTrait : CreatureTrait
{
}
