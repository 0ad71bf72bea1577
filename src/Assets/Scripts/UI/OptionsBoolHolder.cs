// An on/off option.
public abstract class OptionsBoolHolder : OptionsValueHolder<bool>
{
    /// <summary>
    /// Reads and writes defaultValue itself; it stores nothing of its own.
    /// </summary>
    protected bool defaultIsOn { get => defaultValue; set => defaultValue = value; }

    /// <summary>
    /// Initialise passes defaultValue as the fallback.
    /// </summary>
    protected override bool Read(bool fallback) => SaveSystem.GetBool(SaveKey, fallback);
    protected override void Write(bool value) => SaveSystem.SetBool(SaveKey, value);
}
