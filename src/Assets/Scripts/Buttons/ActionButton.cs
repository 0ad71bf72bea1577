/*
 * A menu button, usable while paused, that runs an assigned delegate after optionally closing a
 * message panel and toggling its own state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using System;


public class ActionButton : AbstractMenuButton
{
    public Action action;
    public MessagePanel messageToClose;
    public bool closeConfirmation;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        // With closeConfirmation set, the shared confirmation panel replaces any assigned
        // messageToClose.
        if (closeConfirmation) messageToClose = ConfirmationMessage.I;
        if (messageToClose != null) messageToClose.CloseMessage(false);
        if (isToggleable) TogglePressed();
        action?.Invoke();
    }
}
