/// <summary>
/// The target of the effects that hit no element of the world (global effects): it only carries traits.
/// </summary>
public class VoidGameElement : GameElement
{
    public DynamicTraits dynamicTraits = new DynamicTraits();

    public DynamicTraits DynamicTraits => dynamicTraits;
}
