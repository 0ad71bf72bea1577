/*
 * One-shot, pause-enabled button that starts the tutorial game; its lock is cleared on every
 * enable, so it can fire again each time it is shown.
 */
using UnityEngine;

public class TitleScreenTutorialGameButton : AbstractMenuButton
{
    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
        isOneShot = true;
    }
    
    public override void PerformLogic(bool isOn)
    {
        Game.I.startGameController.NewGame_Tutorial();
    }

    private void OnEnable()
    {
        ResetOneShot();
	}
}
