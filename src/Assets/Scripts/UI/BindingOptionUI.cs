using System;
using System.Linq;

// The key of one game input on one input system: activating it makes the options menu wait for the next key pressed,
// which it then assigns here. A holder value of 0 means the default key, the one StaticInput holds.
public class BindingOptionUI : OptionUI
{
    public static readonly SharedKey[] allSharedKeys = ((SharedKey[])Enum.GetValues(typeof(SharedKey))).Where(k => k != SharedKey.None).ToArray();

    public InputSystem InputSystem;
    public GameInput AssignedGameInput;
    public TextUI keyText;

    private OptionsIntHolder IntHolder => GetComponent<OptionsIntHolder>();
    protected override OptionsValueHolder Holder => IntHolder;

    public override void Activate()
    {
        OptionsMessage.I.StartBinding(this);
    }

    public void Assign(int key, bool byPlayer)
    {
        IntHolder.SetValue(key);
        if (byPlayer) ChangedByPlayer();
        else UpdateDraw();
    }

    public override void UpdateDraw()
    {
        base.UpdateDraw();
        if (keyText == null) return;
        var key = (SharedKey)IntHolder.Value;
        if (key == SharedKey.None && StaticInput.Bindings.ContainsKey(AssignedGameInput)) key = StaticInput.Bindings[AssignedGameInput].GetKey(InputSystem);
        keyText.Text = StaticInput.KeyToName(key);
    }
}
