/*
 * Pause-enabled button that starts a new game; ReenableButtons clears the one-shot state of this
 * button and the linked load button.
 */
using UnityEngine;

public class TitleScreenNewGameButton : AbstractMenuButton
{
    public TitleScreenLoadGameButton loadButton;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }
    
    public override void PerformLogic(bool isOn)
    {
        Game.I.startGameController.OnClickNewGame();
    }

    public void ReenableButtons()
    {
        loadButton.ResetOneShot();
        ResetOneShot();
    }
}
