using UnityEngine;

/// <summary>
/// Marks an object taken from an ObjectPool; Free gives it back (deactivated, and put back under the pool unless reparent is false)
/// </summary>
public class PooledObject : MonoBehaviour
{
    public ObjectPool pool;

    public void Free(bool reparent = true)
    {
        if (pool == null)
        {
            Destroy(gameObject);
            return;
        }
        pool.Return(this, reparent);
    }
}
