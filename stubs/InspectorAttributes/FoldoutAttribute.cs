// Stand-in for the Foldout inspector attribute (an editor-only package): groups fields under a folding header in the
// Unity inspector; here it only holds its arguments.
[System.AttributeUsage(System.AttributeTargets.Field)]
public class FoldoutAttribute : System.Attribute
{
    public readonly string name;
    public readonly bool foldEverything;

    public FoldoutAttribute(string name, bool foldEverything = false)
    {
        this.name = name;
        this.foldEverything = foldEverything;
    }
}
