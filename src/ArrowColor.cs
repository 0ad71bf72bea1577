// The looks of an Arrow (Arrow.SetColor): a sprite set each, COLORABLE tints the white set.
public enum ArrowColor
{
    RED,
    BLUE,
    GREY,
    BROWN_CONTRAST,
    BROWN_LIGHT,
    GREEN_LIGHT,
    GREEN_DARK,
    INVISIBLE,
    COLORABLE
}
