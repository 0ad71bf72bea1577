using System;
using UnityEngine;

// A setting chosen as a level between a minimum and a maximum (a slider of the options); onSet tells who reads it.
public class FloatOption
{
    public readonly int minimum;
    public readonly int maximum;
    public Action onSet;

    public float Value { get; private set; }

    public FloatOption(int minimum, int maximum)
    {
        this.minimum = minimum;
        this.maximum = maximum;
        Value = minimum;
    }

    public void SetOption(int level)
    {
        Value = Mathf.Clamp(level, minimum, maximum);
        onSet?.Invoke();
    }
}
