using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of copies of a prefab, kept inactive under this object; Take grows it by capacityStep when it runs out
/// </summary>
public class ObjectPool : MonoBehaviour
{
    public GameObject prefab;
    public int capacityStep = 10;
    public PoolGenerationPhase phase;
    [SerializeField] List<PooledObject> available = new List<PooledObject>();

    public void Initialise(int capacityStep, PoolGenerationPhase phase)
    {
        this.capacityStep = capacityStep;
        Regenerate(capacityStep, phase);
    }

    /// <summary>
    /// Throws away the free objects and makes n new ones
    /// </summary>
    public void Regenerate(int n, PoolGenerationPhase phase)
    {
        this.phase = phase;
        Clear();
        Grow(n);
    }

    public void Clear()
    {
        foreach (var obj in available)
            if (obj != null) DestroyImmediate(obj.gameObject);
        available.Clear();
    }

    void Grow(int n)
    {
        for (int i = 0; i < n; i++)
        {
            GameObject go = Instantiate(prefab, transform);
            go.name = prefab.name;
            go.SetActive(false);
            var obj = go.GetOrAddComponent<PooledObject>();
            obj.pool = this;
            available.Add(obj);
        }
    }

    public PooledObject Take()
    {
        if (available.Count == 0)
            Grow(Mathf.Max(1, capacityStep));

        int last = available.Count - 1;
        PooledObject obj = available[last];
        available.RemoveAt(last);
        obj.gameObject.SetActive(true);
        return obj;
    }

    public void Return(PooledObject obj, bool reparent)
    {
        obj.gameObject.SetActive(false);
        if (reparent) obj.transform.SetParent(transform, false);
        if (!available.Contains(obj)) available.Add(obj);
    }
}
