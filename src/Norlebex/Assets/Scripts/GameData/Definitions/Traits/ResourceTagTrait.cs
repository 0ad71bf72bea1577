public class ResourceTagTrait : ResourceTrait
{
}
