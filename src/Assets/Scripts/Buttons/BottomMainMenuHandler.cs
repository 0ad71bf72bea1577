/// <summary>
/// Records the idle position and a rough maximum height of 100 (five buttons at 20 each) before
/// base setup.
/// </summary>
public class BottomMainMenuHandler : BottomMenuHandler
{
    public override void Initialise()
    {
        InitIdlePosition(GetAnchoredPos());
        int nBut = 5;
        maxHeight = nBut * 20f; // 20 very rough estimate
        base.Initialise();
    }
}
