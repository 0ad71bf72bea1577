// Stand-in for the Skip attribute (an editor-only package): tells the package's editor tools to pass over the marked
// type; here it is only a mark.
[System.AttributeUsage(System.AttributeTargets.All)]
public class SkipAttribute : System.Attribute { }
