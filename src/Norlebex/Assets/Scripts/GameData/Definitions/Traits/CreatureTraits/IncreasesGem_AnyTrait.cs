public class IncreasesGem_AnyTrait : CreatureTrait
{
}
