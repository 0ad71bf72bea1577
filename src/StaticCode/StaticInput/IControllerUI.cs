// A UI element that changes with the input system (button glyphs...): StaticInput tells it when the player switches.
public interface IControllerUI
{
    void OnChangeInputSystem();
}
