using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Makes the floating UIs of the world's elements: the infos of buildings, creatures and terrains, the terrain
// feedbacks, the buildings' feedbacks and the dots of the dotted lines. They are taken from pools (filled ahead
// by PreGenerateInfoUIsCO while the game loads), or cloned fresh when asked to.
public class GameElementsInfosController : MonoBehaviour, IClearable
{
    public static GameElementsInfosController I { get; private set; }

    public GameElementInfoUI buildingInfoUIPrefab;
    public GameElementInfoUI creatureInfoUIPrefab;
    public GameElementInfoUI terrainInfoUIPrefab;
    public TerrainFeedbackUI terrainFeedbackUIPrefab;
    public BuildingFeedback buildingFeedbackPrefab;
    public FloatingUIElement dotUIPrefab;
    public int nPreGenerated = 50;
    public int nPreGeneratedPerFrame = 10;

    public PooledList<BuildingFeedback> pool_buildingFeedbacks;
    private PooledList<GameElementInfoUI> pool_buildingInfos;
    private PooledList<GameElementInfoUI> pool_creatureInfos;
    private PooledList<GameElementInfoUI> pool_terrainInfos;
    private PooledList<TerrainFeedbackUI> pool_terrainFeedbacks;
    private PooledList<FloatingUIElement> pool_dots;

    private readonly List<GameElementInfoUI> createdInfos = new List<GameElementInfoUI>();

    private void Awake()
    {
        I = this;
    }

    public void Initialise()
    {
        I = this;
        pool_buildingFeedbacks = new PooledList<BuildingFeedback>(buildingFeedbackPrefab);
        pool_buildingInfos = new PooledList<GameElementInfoUI>(buildingInfoUIPrefab);
        pool_creatureInfos = new PooledList<GameElementInfoUI>(creatureInfoUIPrefab);
        pool_terrainInfos = new PooledList<GameElementInfoUI>(terrainInfoUIPrefab);
        pool_terrainFeedbacks = new PooledList<TerrainFeedbackUI>(terrainFeedbackUIPrefab);
        pool_dots = new PooledList<FloatingUIElement>(dotUIPrefab);
    }

    public IEnumerator PreGenerateInfoUIsCO()
    {
        var prefabs = new GameObject[] { buildingInfoUIPrefab.gameObject, creatureInfoUIPrefab.gameObject, terrainInfoUIPrefab.gameObject };
        foreach (var prefab in prefabs)
        {
            var pool = ObjectPoolsHandler.I.GetOrGeneratePool(prefab, nPreGeneratedPerFrame, PoolGenerationPhase.Game);
            var taken = new List<PooledObject>();
            for (int i = 0; i < nPreGenerated; i++)
            {
                taken.Add(pool.Take());
                if (i % nPreGeneratedPerFrame == nPreGeneratedPerFrame - 1) yield return null;
            }
            foreach (var obj in taken) obj.Free();
        }
    }

    public GameElementInfoUI CreateNewInfoUI_Building(bool fromPool = true)
    {
        return NewInfo(pool_buildingInfos, buildingInfoUIPrefab, fromPool);
    }

    public GameElementInfoUI CreateNewInfoUI_Creature(bool fromPool = true)
    {
        return NewInfo(pool_creatureInfos, creatureInfoUIPrefab, fromPool);
    }

    public GameElementInfoUI CreateNewInfoUI_Terrain(bool fromPool = true)
    {
        return NewInfo(pool_terrainInfos, terrainInfoUIPrefab, fromPool);
    }

    public TerrainFeedbackUI CreateNewTerrainFeedbackUI(bool fromPool = true)
    {
        return fromPool ? pool_terrainFeedbacks.Take() : Instantiate(terrainFeedbackUIPrefab, terrainFeedbackUIPrefab.transform.parent);
    }

    public FloatingUIElement CreateNewDotUI()
    {
        return pool_dots.Take();
    }

    private GameElementInfoUI NewInfo(PooledList<GameElementInfoUI> pool, GameElementInfoUI prefab, bool fromPool)
    {
        var info = fromPool ? pool.Take() : Instantiate(prefab, prefab.transform.parent);
        info.Initialise();
        createdInfos.Add(info);
        return info;
    }

    // Takes back the temporary infos that pulses showed
    public void ResetShowInfos()
    {
        createdInfos.RemoveAll(x => x == null);
        foreach (var info in createdInfos)
        {
            info.HideTemporaryInfo();
        }
    }

    public void Clear()
    {
        createdInfos.Clear();
        pool_buildingInfos?.FreeAll();
        pool_creatureInfos?.FreeAll();
        pool_terrainInfos?.FreeAll();
        pool_terrainFeedbacks?.FreeAll();
        pool_dots?.FreeAll();
        // the buildings' feedbacks stay taken: BuildingsHandler keeps each by its cell and initialises it once (its
        // planning info, hidden since, would not find its costs' UI again)
    }
}
