using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the game's visual effects (the prefabs it holds, or any effect prefab) under its own transform,
/// keeps track of them and removes them: at once, or by stopping their particles and letting them die out.
/// </summary>
public class SpecialFXHandler : MonoBehaviour, IClearable
{
    public GameObject smokeEffectFX;
    public GameObject smokeFollowFX;
    public GameObject buildingWipFX;
    public GameObject buildingPlantWipFX;
    public GameObject buildingGrowthActionFX;
    public GameObject damagedBuildingFX;
    public GameObject crumblingBuildingFX;
    public GameObject hitBuildingFX;
    public GameObject terrainChangeFX;
    public GameObject apocalypseFX;
    public GameObject hungerFX;
    public GameObject popsBubbleFX;
    public GameObject spawnBubbleFX;
    public GameObject pulseBubbleFX;
    public GameObject sparkleFX;
    public GameObject scaleSparkleFX;
    public GameObject shineSmallFX;
    public GameObject shineLargeFX;
    public SpecialFX hittingFX;

    private readonly List<GameObject> spawned = new List<GameObject>();

    public void Initialise()
    {
        Clear();
    }

    /// <summary> Destroys every effect spawned that is still in the world. </summary>
    public void Clear()
    {
        foreach (var go in spawned)
        {
            if (go != null) Destroy(go);
        }
        spawned.Clear();
    }

    public GameObject SpawnFX(GameObject prefab)
    {
        var go = Instantiate(prefab, transform);
        spawned.RemoveAll(g => g == null);
        spawned.Add(go);
        return go;
    }

    public SpecialFX SpawnFX(SpecialFX prefab)
    {
        return SpawnFX(prefab.gameObject).GetComponent<SpecialFX>();
    }

    /// <summary> Spawns the effect found in Resources at path, removed cleanly after lifetime seconds. </summary>
    public SpecialFX LoadAndSpawnFX(string path, float lifetime)
    {
        var fx = SpawnFX(Resources.Load<SpecialFX>(path));
        StartCoroutine(CleanDestroyAfterCO(fx.gameObject, lifetime));
        return fx;
    }

    private static IEnumerator CleanDestroyAfterCO(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        CleanDestroyFX(go, false);
    }

    public static void CleanDestroyFX(SpecialFX fx, bool instant = true)
    {
        if (fx != null) CleanDestroyFX(fx.gameObject, instant);
    }

    /// <summary> Removes an effect: at once when instant, else its particles stop emitting and it goes when they have died out. </summary>
    public static void CleanDestroyFX(GameObject go, bool instant = true)
    {
        if (go == null) return;
        if (instant)
        {
            Destroy(go);
            return;
        }
        float remaining = 0f;
        foreach (var ps in go.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop(false);
            remaining = Mathf.Max(remaining, ps.main.startLifetime.constantMax);
        }
        Destroy(go, remaining);
    }
}
