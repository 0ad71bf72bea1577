// Stand-in for the HeaderMark inspector attribute and its TColor palette (an editor-only package): draws a coloured
// header in the Unity inspector; here it only holds its text and colour.
public enum TColor { Orchis, Glacies }

[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Field)]
public class HeaderMarkAttribute : System.Attribute
{
    public readonly string text;
    public readonly TColor color;

    public HeaderMarkAttribute(string text, TColor color)
    {
        this.text = text;
        this.color = color;
    }
}
