/// <summary>
/// Hat accessory animation; it adds nothing to the shared detail animation base.
/// </summary>
public class HatAnimation : PipDetailAnimation
{
}
