/*
 * Forwards hover enter and exit to the linked auto-hiding GUI, so it shows while hovered.
 */
using UnityEngine;
using static MonoExtensions;

public class OnHoverAutoHide : InteractableUIElement
{
    public AutoHidingGUI autoHidingGUI;

    public override void Enter()
    {
        autoHidingGUI.ShowingOn();
    }

    public override void Exit()
    {
        autoHidingGUI.ShowingOff();
    }
}
