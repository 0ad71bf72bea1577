using System;

/// <summary>
/// A bool that stays on while more pushes than pulls have been made (e.g. nested pause requests)
/// </summary>
[Serializable]
public struct BoolCounter
{
    public int Value;

    public bool On => Value > 0;

    public void Push() => Value++;

    public void Pull()
    {
        if (Value > 0) Value--;
    }

    public void Clear() => Value = 0;
}
