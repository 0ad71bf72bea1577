/// <summary>
/// Holds one DynamicTraits set; Clear empties it, and HasTraits reports whether any pairs remain.
/// </summary>
public class GameGEDState
{
    public bool HasTraits => this.dynamicTraits.Pairs.Count>0;

    public void Clear()
    {
        dynamicTraits.Clear();
    }

    public DynamicTraits dynamicTraits = new DynamicTraits();
}
