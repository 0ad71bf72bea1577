/// <summary>
/// A research tree node that carries an array of further tree nodes.
/// </summary>
public class ResearchSubTreeNode : ResearchTreeNode
{
    public ResearchTreeNode[] nodes;
}
