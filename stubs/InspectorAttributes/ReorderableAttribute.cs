// Stand-in for the Reorderable inspector attribute (an editor-only package): shows an array or list as a reorderable
// list in the Unity inspector; here it is only a mark.
[System.AttributeUsage(System.AttributeTargets.Field)]
public class ReorderableAttribute : System.Attribute { }
