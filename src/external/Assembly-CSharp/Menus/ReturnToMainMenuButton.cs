/// <summary>
/// Menu button, kept enabled during pause, that moves the camera back to the title, but only in the
/// chosen game phase, once the title phase has been reached, and while no game is loading.
/// </summary>
public class ReturnToMainMenuButton : AbstractMenuButton
{
    public Game.GamePhase onlyOnGamePhase;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        if (!Game.I.IsPhase(onlyOnGamePhase))
        {
            return;
        }
        if (Game.I.cameraIntroController.ReachedTitlePhaseOnce)
        {
            if (Game.I.startGameController.IsLoadingGame)
            {
                return;
            }
            Game.I.cameraIntroController.MoveToTitle();
        }
    }
}
