/*
 * Skips the standalone module's event processing entirely while controller input is active.
 */
using UnityEngine.EventSystems;

public class CustomInputModule : StandaloneInputModule
{
    public override void Process()
    {
        if (StaticInput.CurrentInputSystem == InputSystem.Controller) return;
		base.Process();
    }
}
