// The device the player is using: the mouse with the keyboard, or a controller.
// The other names are the older names of the mouse-and-keyboard system, kept by the callers that use them.
public enum InputSystem
{
    MouseAndKeyboard,
    Controller,
    Keyboard = MouseAndKeyboard,
    Mouse = MouseAndKeyboard,
    KeyboardMouse = MouseAndKeyboard,
    MKB = MouseAndKeyboard,
}
