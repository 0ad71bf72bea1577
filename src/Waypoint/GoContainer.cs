using UnityEngine;

/// <summary>
/// An element that may stand for a GameObject, stored in caches at its CacheIndex
/// </summary>
public abstract class GoContainer
{
    public GameObject go;

    protected GoContainer(GameObject go)
    {
        this.go = go;
    }

    public abstract int CacheIndex { get; }
}
