// A level between a minimum and a maximum (the menu's slider keeps it there), or a key code for the bindings (kept as is).
public abstract class OptionsIntHolder : OptionsValueHolder<int>
{
    public int minimum;
    public int maximum = 9;

    protected override int Read(int fallback) => SaveSystem.GetInt(SaveKey, fallback);
    protected override void Write(int value) => SaveSystem.SetInt(SaveKey, value);
}
