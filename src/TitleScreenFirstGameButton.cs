/*
 * One-shot, pause-enabled button that starts a new game; ReenableButtons clears the one-shot lock
 * so it can fire again.
 */
using UnityEngine;

public class TitleScreenFirstGameButton : AbstractMenuButton
{
    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
        isOneShot = true;
    }
    
    public override void PerformLogic(bool isOn)
    {
        Game.I.startGameController.OnClickNewGame();
    }

    public void ReenableButtons()
    {
        ResetOneShot();
    }
}
