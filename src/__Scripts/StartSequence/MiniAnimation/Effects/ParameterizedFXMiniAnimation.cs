/*
 * Spawns a configured FX prefab for a mini animation step and places it according to showChoice:
 * at the world origin, on the first target or creature, on every target, at the targets' average
 * position, or on the shared target. CreateFX hands the parent EventLogic and this object to the
 * prefab's ParameterizedFX component when it has one. It registers each spawned FX with the
 * SSGAData, for removal either at revert or at the end of the appearance. The sound plays through
 * the data after placement, and the coroutine finishes in the same frame.
 */
using System.Collections;
using System.Collections.Generic;
using Cat;
using UnityEngine;


public class ParameterizedFXMiniAnimation : AbstractMiniAnimation
{

    public GameObject specificFXPrefab;
    public FXShowChoice showChoice;
    public bool followTarget = true;

    public AudioClipContainer sfx;
    public bool keepUntilRevert;

    public bool spawnBelow;
    void OnValidate()
    {
        // Prefab assets that are not in a scene are skipped, so only scene instances get renamed.
        if (!gameObject.scene.IsValid()) return;
        if (specificFXPrefab != null)
        {
            name = "FX_" + specificFXPrefab.name;
        }
    }

    /// <summary>
    /// Only keeping the FX until revert makes this step need loading.
    /// </summary>
    public override bool NeedsLoad => keepUntilRevert;


    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        GameObject fx;
        switch (showChoice)
        {
            case FXShowChoice.Global:
                fx = CreateFX(data);
                fx.transform.position = Vector3.zero;
                break;
            case FXShowChoice.FirstTarget:
                fx = CreateFX(data);
                targets[0].PlaceHere(fx, followTarget);
                if (spawnBelow)
                {
                    (targets[0] as Creature).SpawnBelow(fx);
                }
                break;
            case FXShowChoice.FirstCreature:
                fx = CreateFX(data);
                creatures[0].PlaceHere(fx, followTarget);
                if (spawnBelow)
                {
                    creatures[0].SpawnBelow(fx);
                }
                break;
            case FXShowChoice.OnePerTarget:
                foreach (var tt in targets)
                {
                    fx = CreateFX(data);
                    tt.PlaceHere(fx, followTarget);
                    if (spawnBelow)
                    {
                        (tt as Creature).SpawnBelow(fx);
                    }
                }
                break;
            // Only Y comes from the average of target positions, and X and Z stay wherever SpawnFX
            // left the FX. For example, targets at y=1 and y=3 give y=2, then the depth is
            // corrected on the grid.
            case FXShowChoice.InMiddleY:
                fx = CreateFX(data);
                var avgPos = Vector3.zero;
                foreach (var tt in targets)
                {
                    avgPos += tt.transform.position;
                }

                avgPos /= targets.Count;

                TransformUtils.SetY(fx.transform, avgPos.y);

                fx.transform.position = Game.I.grid.FixPosDepthOnGrid(fx.transform.position);

                break;
            case FXShowChoice.InMiddle:
                fx = CreateFX(data);

                avgPos = Vector3.zero;
                foreach (var tt in targets)
                {
                    avgPos += tt.transform.position;
                }

                avgPos /= targets.Count;

                // Full averaged position. For example, targets at (0,0,0) and (2,4,0) give (1,2,0)
                // before the depth correction.
                fx.transform.position = avgPos;
                fx.transform.position = Game.I.grid.FixPosDepthOnGrid(fx.transform.position);

                break;
            case FXShowChoice.OnSharedTarget:
                fx = CreateFX(data);

                // The FX is first placed at the shared target's position. If that object carries a
                // MapTerrain, the terrain's PlaceHere then repositions it.
                fx.transform.position = data.sharedTargetGO.transform.position;
                if (data.sharedTargetGO.GetComponent<MapTerrain>())
                {
                    data.sharedTargetGO.GetComponent<MapTerrain>().PlaceHere(fx);

                }

                break;
        }

        data.PlaySFX(sfx);
        yield break;

    }


    GameObject CreateFX(SSGAData data)
    {
        var fx = Game.I.specialFXHandler.SpawnFX(specificFXPrefab);
        var parameterized = fx.GetComponent<ParameterizedFX>();
        if (parameterized)
        {
            parameterized.eventLogic = GetComponentInParent<EventLogic>();
            parameterized.UpdateParameters(gameObject);
        }

        // Each FX goes into exactly one of the two data lists, and that list decides when it is
        // deleted.
        if (keepUntilRevert)
        {
            data.spawnedFXToDeleteAtRevert.Add(fx);
        }
        else
        {
            data.spawnedFXsToDeleteAtEndOfAppearance.Add(fx);
        }

        return fx;
    }

}
