using System;
using Cat.Localization;

// A choice among the holder's values, shown by its text (locValues, else the text of locValuesKeys, else the value
// itself); activating it moves to the next value, round.
public class DropdownOptionUI : OptionUI
{
    public TextUI valueText;

    private OptionsStringHolder StringHolder => GetComponent<OptionsStringHolder>();
    protected override OptionsValueHolder Holder => StringHolder;

    public override void Activate()
    {
        var values = StringHolder.values;
        if (values == null || values.Length == 0) return;
        int i = IndexOf(StringHolder);
        StringHolder.SetValue(values[(i + 1) % values.Length]);
        ChangedByPlayer();
    }

    public override void UpdateDraw()
    {
        base.UpdateDraw();
        if (valueText != null) valueText.Text = ShownText(StringHolder);
    }

    // the value as the option reads it may differ in case from the values (a language: English, english)
    private static int IndexOf(OptionsStringHolder h)
    {
        return h.values == null ? -1 : Array.FindIndex(h.values, v => string.Equals(v, h.Value, StringComparison.OrdinalIgnoreCase));
    }

    private static string ShownText(OptionsStringHolder h)
    {
        int i = IndexOf(h);
        if (i < 0) return h.Value;
        if (h.locValues != null && i < h.locValues.Length) return h.locValues[i];
        if (h.locValuesKeys != null && i < h.locValuesKeys.Length) return LocalizationEngine.GetText(h.locValuesKeys[i]);
        return h.values[i];
    }
}
