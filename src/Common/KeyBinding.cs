/*
 * Stores one SharedKey per input system, keyboard-and-mouse or controller, set and read through
 * matching switches; any other InputSystem value makes either method throw
 * ArgumentOutOfRangeException.
 */
using System;

public class KeyBinding
{
    /// <summary>
    /// Keeps its default value until SetKey is called for that input system.
    /// </summary>
    private SharedKey KeyboardKey;
    private SharedKey ControllerKey;

    public void SetKey(InputSystem inputSystem, SharedKey key)
    {
        switch (inputSystem)
        {
            case InputSystem.MouseAndKeyboard : KeyboardKey = key; break;
            case InputSystem.Controller : ControllerKey = key; break;
            default: throw new ArgumentOutOfRangeException("inputSystem", inputSystem, null);
        }
    }

    public SharedKey GetKey(InputSystem inputSystem)
    {
        switch (inputSystem)
        {
            case InputSystem.MouseAndKeyboard : return KeyboardKey; 
            case InputSystem.Controller : return ControllerKey;
            default: throw new ArgumentOutOfRangeException("inputSystem", inputSystem, null);
        }
    }
}
