public class AttractsEvent_AnyTrait : CreatureTrait
{
}
