// The panel of custom information of the game interface; one in the scene, reached through I.
public class CustomInfoPanel : UIPanel
{
    public static CustomInfoPanel I { get; private set; }

    public override void Awake()
    {
        I = this;
        base.Awake();
    }
}
