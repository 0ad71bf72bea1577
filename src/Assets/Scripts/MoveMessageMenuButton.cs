/*
 * A button, usable while paused, that pushes the assigned message panel up or down depending on
 * moveUp.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class MoveMessageMenuButton : AbstractMenuButton
{
    public MessagePanel message;
    public bool moveUp;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        if (moveUp) message.PushUp();
        else message.PushDown();
    }
}
