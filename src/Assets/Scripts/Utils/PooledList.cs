/*
 * Keeps a list of objects taken from a shared pool so FreeAll can return them all at once. Pools
 * are fetched or created through ObjectPoolsHandler for the Game phase, with a capacity step of 10
 * unless one is given.
 */
using System.Collections.Generic;

using UnityEngine;

public class PooledList<T> where T : Component
{
    private ObjectPool pool;
    public PooledList(T prefabComponent) : this(prefabComponent.gameObject)
    {
    }

    private List<PooledObject> list = new List<PooledObject>();

    public PooledList(GameObject prefab)
    {
        pool = ObjectPoolsHandler.I.GetOrGeneratePool(prefab, 10, PoolGenerationPhase.Game);
    }

    public PooledList(GameObject prefab, int capacityStep)
    {
        pool = ObjectPoolsHandler.I.GetOrGeneratePool(prefab, capacityStep, PoolGenerationPhase.Game);
    }

    public T Take()
    {
        var toReturn = pool.Take();
        list.Add(toReturn);

        // Each taken object is placed under the prefab's parent.
        toReturn.transform.AssignParent(pool.prefab.transform.parent);

        return toReturn.GetComponent<T>();
    }

	/// <summary>
	/// Frees pooled object
	/// </summary>
    public void Free(T component)
    {
        var pooled = component.GetComponent<PooledObject>();
        // Removed from the tracking list before being freed, so a later FreeAll does not free it a
        // second time.
        list.Remove(pooled);
        pooled.Free();
    }

    public void FreeAll()
    {
        foreach (var obj in list)
        {
            obj.Free();
        }
        list.Clear();
    }
}
