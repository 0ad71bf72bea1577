using System;
using System.Collections.Generic;

/// <summary>
/// A list of elements of which one is selected: Select tells each element whether it is the selected one
/// </summary>
public class Selector<T>
{
    public List<T> Elements = new List<T>();

    public void Select(int index, Action<T, bool> apply)
    {
        for (int i = 0; i < Elements.Count; i++)
            apply(Elements[i], i == index);
    }
}
