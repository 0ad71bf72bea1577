public class MiddleCanWork_CreatureTrait : CreatureTrait
{
}
