/*
 * Keeps one ObjectPool per prefab as a child GameObject of this handler, reached through a lazily
 * cached static I. Prefabs and pools sit in two parallel public lists whose entries share an
 * index, so every add or clear must touch both. GetOrGeneratePool creates pools on demand; the
 * context-menu commands and RegenerateAllPools refill, clear or rebuild them, the last from the
 * stored prefab list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectPoolsHandler : MonoBehaviour
{
    static ObjectPoolsHandler instance;
    public static ObjectPoolsHandler I
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ObjectPoolsHandler>();
            }

            return instance;
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    #region Pools

    [ContextMenu("Refill All")]
    public void RefillAllPools()
    {
        var pools = GetComponentsInChildren<ObjectPool>(true);
        foreach (var pool in pools)
        {
            // Each pool, active or not, is refilled with its own capacity step in the Editor
            // phase.
            pool.Regenerate(pool.capacityStep, PoolGenerationPhase.Editor);
        }
    }

    [ContextMenu("Clear All")]
    public void ClearAllPools()
    {
        var pools = GetComponentsInChildren<ObjectPool>(true);
        foreach (var pool in pools)
        {
            pool.Clear();
        }
    }

    /// <summary>
    /// Destroys every direct child at once, removes null and duplicate prefabs, then empties both
    /// lists and rebuilds a pool per prefab with capacity step 0, which GetOrGeneratePool replaces
    /// by the pool's default. The lists must be emptied first, since GetOrGeneratePool creates
    /// nothing for a prefab already in pools_keys.
    /// </summary>
    public void RegenerateAllPools()
    {
        var transforms = GetComponentsInChildren<Transform>(true);
        var children = new List<GameObject>();
        foreach (var tr in transforms)
        {
            if (tr == transform)
                continue;
            if (tr.parent != transform)
                continue;

            children.Add(tr.gameObject);
        }

        foreach (var child in children)
        {
            DestroyImmediate(child);
        }

        pools_keys = pools_keys.LWhere(k => k != null);
        pools_keys = new HashSet<GameObject>(pools_keys).ToList();
        foreach (var pool in pools_values)
        {
            DestroyImmediate(pool);
        }

        var prefabs = new List<GameObject>(pools_keys);
        pools_values.Clear();
        pools_keys.Clear();
        foreach (var prefab in prefabs)
        {
            RegeneratePool(prefab, 0, PoolGenerationPhase.Editor);
        }
    }

    public List<GameObject> pools_keys = new List<GameObject>();
    public List<ObjectPool> pools_values = new List<ObjectPool>();

    public void RegeneratePool(GameObject prefab, int capacityStep, PoolGenerationPhase phase)
    {
        var pool = GetOrGeneratePool(prefab, capacityStep, phase);
        pool.Regenerate(pool.capacityStep, phase);
    }

    ObjectPool FindPoolForPrefab(GameObject prefab)
    {
        foreach (var pool in pools_values)
        {
            if (pool.prefab == prefab)
                return pool;
        }

        GetComponentsInChildren<PooledObject>(true);
        return null;
    }

    public ObjectPool GetPool(string keyName)
    {
        // Names match ignoring case; when none does, FindIndex gives -1 and the indexer throws
        // ArgumentOutOfRangeException.
        var index = pools_keys.FindIndex(x => string.Equals(x.name, keyName, StringComparison.OrdinalIgnoreCase));
        var pool = pools_values[index];
        return pool;
    }

    public ObjectPool GetPool(GameObject prefab)
    {
        var index = pools_keys.IndexOf(prefab);
        var pool = pools_values[index];
        return pool;
    }

    public ObjectPool GetOrGeneratePool(GameObject prefab, int capacityStep = 10, PoolGenerationPhase phase = PoolGenerationPhase.Game)
    {
        ObjectPool pool;
        if (!pools_keys.Contains(prefab))
        {
            pool = FindPoolForPrefab(prefab);
            if (!pool)
            {
                var go = new GameObject(prefab.name + "_POOL");
                go.transform.SetParent(transform);
                pool = go.AddComponent<ObjectPool>();
                pool.prefab = prefab;
                // A step of 0 means the default capacity step already set on the new pool.
                if (capacityStep == 0)
                {
                    capacityStep = pool.capacityStep;
                }

                pool.Initialise(capacityStep, phase);
                // The pool object starts inactive and is registered under the same index in both
                // lists.
                pool.SetActive(false);

                pools_keys.Add(prefab);
                pools_values.Add(pool);
            }
        }
        else
        {
            var index = pools_keys.IndexOf(prefab);
            pool = pools_values[index];
        }

        return pool;
    }

    #endregion
}
