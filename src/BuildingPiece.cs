using UnityEngine;


[System.Serializable]
public class BuildingPiece
{
    public enum ShowType
    {
        Always,
        Active,
        Inactive,
        Ripe,
        Growing1,
        Growing2,
        Growing3,
        Disabled,
        Built,
        COUNT
    }

    public int optionalIndex; // if multiple frames are optional to be displayed
    public int optionalSequentialIndex;
    public int optionalN;

    public Sprite[] frames;
    public Sprite[] variants;

    public int depth; // higher means closer to foreground

    public PixelAnim pixelAnim;

    public int animPeriod = 1;

    public Vector2Int anim; // whether or not it's animated

    public bool windAffected;
    public bool flat;

    public Vector2Int offset;

    public ShowType showType;
}
