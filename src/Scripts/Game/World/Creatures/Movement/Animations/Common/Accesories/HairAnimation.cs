/// <summary>
/// Overrides the hat values: vertical offset -1 and relative depth -0.01.
/// </summary>
public class HairAnimation : HatAnimation
{
    protected override int y_offset => -1;
    protected override float RELATIVE_DEPTH => -0.01f;
}
