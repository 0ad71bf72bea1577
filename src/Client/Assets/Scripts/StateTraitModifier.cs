/*
 * Generic ordered list of trait definitions for subclasses to iterate; Add keeps duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class TraitsModifier<T> where T : TraitDefinition
{
    public void Clear()
    {
        traits.Clear();
    }
    public void Add(T trait)
    {
        traits.Add(trait);
    }
    protected List<T> traits = new List<T>();
}
