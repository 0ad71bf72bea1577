/// <summary>
/// Menu button that asks the tutorial controller to skip the tutorial.
/// </summary>
public class SkipButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        Game.I.tutorialController.ActionSkipTutorial();
    }
}
