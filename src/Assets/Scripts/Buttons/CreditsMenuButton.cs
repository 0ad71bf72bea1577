/*
 * A button, usable while paused, that asks the intro camera controller to move to the credits
 * view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class CreditsMenuButton : AbstractMenuButton
{
    public override void Awake()
    {
        isEnabledDuringPause = true;
        base.Awake();
    }

    public override void PerformLogic(bool isOn)
    {
        I.cameraIntroController.MoveToCredits();
    }
}
