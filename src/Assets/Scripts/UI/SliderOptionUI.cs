using UnityEngine.UI;

// A level option: a slider in whole steps between the holder's minimum and maximum, with the level written beside it.
public class SliderOptionUI : OptionUI
{
    public Slider slider;
    public TextUI valueText;

    private OptionsIntHolder IntHolder => GetComponent<OptionsIntHolder>();
    protected override OptionsValueHolder Holder => IntHolder;

    public override void Initialise()
    {
        slider.wholeNumbers = true;
        slider.minValue = IntHolder.minimum;
        slider.maxValue = IntHolder.maximum;
        slider.onValueChanged.AddListener(OnSlide);
        base.Initialise();
    }

    private void OnSlide(float v)
    {
        int level = (int)v;
        if (level == IntHolder.Value) return;
        IntHolder.SetValue(level);
        ChangedByPlayer();
    }

    public override void UpdateDraw()
    {
        base.UpdateDraw();
        slider.SetValueWithoutNotify(IntHolder.Value);
        if (valueText != null) valueText.Text = IntHolder.Value.ToString();
    }
}
