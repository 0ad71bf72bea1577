/*
 * Pause-enabled button that forwards to the start game controller's delete handler;
 * ReenableButtons clears the one-shot state of both this button and the linked load button.
 */
using UnityEngine;

public class TitleScreenDeleteGameButton : AbstractMenuButton
{
    public TitleScreenLoadGameButton loadButton;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }
    
    public override void PerformLogic(bool isOn)
    {
        Game.I.startGameController.OnClickDeleteGame(null, null, true);
    }

    public void ReenableButtons()
    {
        loadButton.ResetOneShot();
        ResetOneShot();
    }
}
