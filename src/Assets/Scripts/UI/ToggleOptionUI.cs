using UnityEngine.UI;

// An on/off option: its toggle shows the holder's value, and a click on it (or on the row) flips it.
public class ToggleOptionUI : OptionUI
{
    public Toggle toggle;

    private OptionsBoolHolder BoolHolder => GetComponent<OptionsBoolHolder>();
    protected override OptionsValueHolder Holder => BoolHolder;

    public override void Initialise()
    {
        toggle.onValueChanged.AddListener(OnToggle);
        base.Initialise();
    }

    private void OnToggle(bool on)
    {
        if (on == BoolHolder.Value) return;
        BoolHolder.SetValue(on);
        ChangedByPlayer();
    }

    // A toggle on this very object takes the click itself
    public override void Activate()
    {
        if (toggle.gameObject != gameObject) toggle.isOn = !toggle.isOn;
    }

    public override void UpdateDraw()
    {
        base.UpdateDraw();
        toggle.SetIsOnWithoutNotify(BoolHolder.Value);
    }
}
