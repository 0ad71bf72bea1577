/// <summary>
/// Abstract base type with only a protected parameterless constructor.
/// </summary>
public abstract class ResearchTreeNode
{
    protected ResearchTreeNode()
    {
    }
}
