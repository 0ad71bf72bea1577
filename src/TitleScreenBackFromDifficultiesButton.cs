/*
 * Pause-enabled button that finds the title screen buttons handler in the scene and resets it to
 * its initial state.
 */
using UnityEngine;

public class TitleScreenBackFromDifficultiesButton : AbstractMenuButton
{
    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        var titleScreenButtonsHandler = FindObjectOfType<TitleScreenButtonsHandler>();
        titleScreenButtonsHandler.ReturnToInitialState();
    }
}
