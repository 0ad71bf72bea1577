using UnityEngine;

/// <summary>
/// A marked pixel of a building's " Data" texture: its colour (as a tag id) and its position
/// </summary>
public struct TaggedPixelData
{
    public int tagId;
    public Vector2 pos;

    public TaggedPixelData(int tagId, Vector2 pos)
    {
        this.tagId = tagId;
        this.pos = pos;
    }

    public static int ColToHash(Color c)
        => ColToHash(Mathf.RoundToInt(c.r * 255f), Mathf.RoundToInt(c.g * 255f), Mathf.RoundToInt(c.b * 255f), Mathf.RoundToInt(c.a * 255f));

    public static int ColToHash(int r, int g, int b, int a)
        => (r << 24) | (g << 16) | (b << 8) | a;
}
