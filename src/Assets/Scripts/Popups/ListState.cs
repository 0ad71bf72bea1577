/// <summary>
/// Holds a single current index for a list.
/// </summary>
public class ListState
{
    public int CurrentIndex;
}
