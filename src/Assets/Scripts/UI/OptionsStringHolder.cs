using System;

// A choice among values; the menu shows locValues, or the texts of locValuesKeys, or the values themselves.
// The generator, when set, fills the values when the option is made ready.
public abstract class OptionsStringHolder : OptionsValueHolder<string>
{
    public string[] values;
    public string[] locValues;
    public string[] locValuesKeys;
    public Action<OptionsStringHolder> generator;

    public override void Initialise()
    {
        generator?.Invoke(this);
        base.Initialise();
    }

    protected override string Read(string fallback) => SaveSystem.GetString(SaveKey, fallback);
    protected override void Write(string value) => SaveSystem.SetString(SaveKey, value);
}
