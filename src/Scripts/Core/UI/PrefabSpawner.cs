using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// It's mostly for runtime generation in the ClanUI, keybinding, etc.
/// It makes no sense to have an inactive object in the Hierarchy and clone it into another prefab, so we put one object danging there.
/// IMPORTANT: Just run the InspectorButton once.
/// </summary>
public class PrefabSpawner : MonoBehaviour
{
    public bool pooled;
    [SerializeField] ObjectPool pool;
    public GameObject prefabGO;
    public GameObject spawnedGo; // You can assign this in case you spawned it somewhere else and want to access it.
    
    
    
    #region Regenerate Pool in Runtime
    [ContextMenu("Regenerate Pool")]
    void RegeneratePool()
    {
        ObjectPoolsHandler.I.RegeneratePool(prefabGO, 10,PoolGenerationPhase.Editor);
        pool = ObjectPoolsHandler.I.GetOrGeneratePool(prefabGO, 10, PoolGenerationPhase.Editor);
    }
    #endregion

    public GameObject Spawn()
    {
        Destroy(GetComponent<Image>());
        return MonoExtensions.Clone(prefabGO, transform);
    }

    /// <summary>
    /// Gets the child component and if the object was not spawned by this spawner, it creates one from a pool
    /// </summary>
    public T SpawnAndGet<T>() where T : Component
    {
        Destroy(GetComponent<Image>()); // This is a bit brittle
        
        T child = GetComponentInChildren<T>();
        if (child != null)
        {
            spawnedGo = child.gameObject;
            return child;
        }
        
        if (spawnedGo == null)
        {
            if (pool == null)
            {
                pool = ObjectPoolsHandler.I.GetOrGeneratePool(prefabGO, 10, PoolGenerationPhase.Editor);
            }
            var newGo = pool.Take().gameObject;
            newGo.transform.AssignParent(transform);
            newGo.SetActiveFast(true);
            spawnedGo = newGo;
        }
        
        return spawnedGo.GetComponent<T>();
    }
}
