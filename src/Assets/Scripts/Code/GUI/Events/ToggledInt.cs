using System;

/// <summary>
/// An int value that is shown only when toggled on (default: off, 0)
/// </summary>
[Serializable]
public struct ToggledInt
{
    public bool toggled;
    public int value;

    public ToggledInt(bool toggled, int value)
    {
        this.toggled = toggled;
        this.value = value;
    }
}
