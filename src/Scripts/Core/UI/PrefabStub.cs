using System;
using UnityEngine;

//Script that adds functionality to an Object
public class PrefabStub : MonoBehaviour
{
    public GameObject PrefabGO;
    public bool SpawnAtStart;
    public bool SpawnOnlyInRealGame;
    
    GameObject spawnedGO;

    public void Start()
    {
        if (SpawnAtStart)
            Spawn();
    }

    public GameObject Spawn()
    {
        // In fast work mode, stubs marked real-game-only spawn nothing and return null.
        if (SpawnOnlyInRealGame && TConfig.I.fastWorkMode)
        {
            return null;
        }

        // Returns the cached instance while it still exists, so Start and manual calls never
        // create two.
        if (spawnedGO != null)
        {
            return spawnedGO;
        }
        
        Transform t = transform;
        // Created under the same parent, then given the stub's sibling index and local transform.
        GameObject cloned = Instantiate(PrefabGO, t.parent, true);
        cloned.transform.SetSiblingIndex(t.GetSiblingIndex());
        cloned.transform.localEulerAngles = t.localEulerAngles;
        cloned.transform.localPosition = t.localPosition;
        cloned.transform.localScale = t.localScale;
        
        gameObject.SetActiveFast(false);
        spawnedGO = cloned;
        return cloned;
    }
}
