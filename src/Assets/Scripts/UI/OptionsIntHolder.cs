using UnityEngine;

// A level between a minimum and a maximum.
public abstract class OptionsIntHolder : OptionsValueHolder<int>
{
    public int minimum;
    public int maximum = 9;

    protected override int Read(int fallback) => Mathf.Clamp(SaveSystem.GetInt(SaveKey, fallback), minimum, maximum);
    protected override void Write(int value) => SaveSystem.SetInt(SaveKey, value);
}
