using UnityEngine;

// The glyph of the key or button bound to a game input (the tutorial's "press A"), shown while the player uses
// a controller, or always when asked. Redrawn when the player switches input system.
public class ControllerIconUI : MonoBehaviour, IControllerUI
{
    public GameInput Input = GameInput.accept;
    public bool alwaysShow;
    public TextUI textUI;

    private string drawnIcon;
    private bool registered;

    void Awake()
    {
        if (textUI == null) textUI = GetComponentInChildren<TextUI>(true);
        if (!registered) StaticInput.RegisterUI(this);
        registered = true;
    }

    void OnEnable()
    {
        Redraw(false);
    }

    public void OnChangeInputSystem()
    {
        Redraw(true);
    }

    /// <summary>Shows the input's glyph (rewritten only if it changed, unless forced) or hides it off controller.</summary>
    public void Redraw(bool force)
    {
        bool shown = alwaysShow || StaticInput.CurrentInputSystem == InputSystem.Controller;
        if (textUI != null)
        {
            textUI.SetActive(shown);
            string icon = StaticInput.GameInputToIcon(Input);
            if (shown && (force || icon != drawnIcon))
            {
                textUI.Text = icon;
                drawnIcon = icon;
            }
        }
    }
}
