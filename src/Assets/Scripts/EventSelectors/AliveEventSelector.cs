/*
 * Base for creature event selectors: Select forwards straight to the subclass's SelectInternal,
 * passing checkOnly unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AliveEventSelector<T> : EventSelector<T> where T : Creature
{
    protected abstract List<T> SelectInternal(bool checkOnly);

    public override List<T> Select(bool checkOnly)
    {
        return SelectInternal(checkOnly);
    }
}
