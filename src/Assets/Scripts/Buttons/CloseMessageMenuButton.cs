using UnityEngine;

// The close button of a message panel. While the controller's focus is on its message, the back key presses it.
public class CloseMessageMenuButton : AbstractMenuButton
{
    public MessagePanel message;

    /// <summary>Set by the focus group of the message while the controller moves in it.</summary>
    public bool ControllerFocused;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
        if (message == null) message = GetComponentInParent<MessagePanel>();
    }

    public override void Update()
    {
        base.Update();
        if (ControllerFocused && !noKeyActivatesThis && StaticInput.InputDown(GameInput.back) && CanInteract()) Activate();
    }

    public override void PerformLogic(bool isOn)
    {
        message.CloseMessage();
    }
}
