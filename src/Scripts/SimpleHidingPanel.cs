/// <summary>
/// Hiding panel that initialises itself on Awake, turns off manual control for good, and offers
/// DoShow and DoHide wrappers.
/// </summary>
public class SimpleHidingPanel : HidingMenuHandler
{
    public override void Awake()
    {
        base.Awake();
        Initialise();
        DisableManualControlForever();
    }

    public void DoShow()
    {
        SetPhaseShown(false, false);
    }
    
    public void DoHide()
    {
        SetPhaseHidden(false, true, false, false);
    }
}
