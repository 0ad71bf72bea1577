/// <summary>
/// A research tree node that carries an array of further tree nodes.
/// </summary>
public class ResearchSwitchableNode : ResearchTreeNode
{
    public ResearchTreeNode[] nodes;

}
