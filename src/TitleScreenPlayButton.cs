/*
 * Play button for the title screen that starts first play only when the title phase is ready.
 */
using UnityEngine;

public class TitleScreenPlayButton : AbstractMenuButton
{
    public TitleMessagePanel MessagePanel;
    
    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }
    
    public override void PerformLogic(bool isOn)
    {
        // A press is dropped silently during the switch to the menu phase and before the title
        // phase was reached once. It is also dropped when the intro camera isn't at TITLE, or
        // while the panel is closed or still moving.
        if (TitleMessagePanel.isSwitchingToMenuPhase)
            return;
        
        if (!TitleMessagePanel.reachedTitlePhaseOnce)
            return;
        
        if (CameraIntroController.I.CurrentPhase != CameraIntroController.IntroPhase.TITLE)
            return;
		
        if (!MessagePanel.IsOpen) return;
        if (MessagePanel.IsMoving()) return;

        Game.I.startGameController.OnClickFirstPlay();
    }

    public void ReenableButtons()
    {
        ResetOneShot();
    }
}
