/*
 * Chooses a GameObject as the shared target and stores it in data.sharedTargetGO for later steps.
 * The candidates are a terrain from the terrain filters, a building from the building filters, or
 * the first target itself. Choose picks either the candidate closest to the first target or a
 * random one, and returns null for an empty list. If no source flag is set, the shared target is
 * overwritten with null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;


public class SetSharedTargetMiniAnimation : AbstractMiniAnimation
{
    [Header("Parameters")]

    public bool useTerrainFilters;
    public TerrainSelectionFilters terrainSelectionFilters;
    public bool useCurrentBuilding;
    public bool useBuildingFilters;
    public BuildingSelectionFilters buildingSelectionFilters;
    public bool getClosest;


    void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;
        if (GetComponentInParent<StartSequenceGeneralAnimation>() == null) return;

        name = "SetSharedTarget_";
        if (useTerrainFilters)
        {
            name += terrainSelectionFilters.GetPrettyName(true);
        }
        if (useBuildingFilters)
        {
            name += buildingSelectionFilters.GetPrettyName(true, false, false);
        }
        if (useCurrentBuilding)
        {
            name += "CURRENT";
        }
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        // targets[0] is read up front for every branch, because Choose measures distance from it.
        var firstT = targets[0];
        GameObject chosen = null;
        if (useTerrainFilters)
        {
            var lstTerrains = terrainSelectionFilters.GetFromAll();
            if (lstTerrains.Count == 0)
            {
                // When the filters find no terrain, canPickFarFromVillage is turned on for one
                // retry and then restored, so the serialized filter keeps its value.
                var previousCanPickFar = terrainSelectionFilters.canPickFarFromVillage;
                terrainSelectionFilters.canPickFarFromVillage = true;
                lstTerrains = terrainSelectionFilters.GetFromAll();
                terrainSelectionFilters.canPickFarFromVillage = previousCanPickFar;
            }
            chosen = Choose(firstT, lstTerrains);
        }
        else if (useBuildingFilters)
        {
            var lsBuildings = buildingSelectionFilters.GetFromAll(null);
            chosen = Choose(firstT, lsBuildings);

        }
        else if (useCurrentBuilding)
        {
            chosen = targets[0].gameObject;
        }

        data.sharedTargetGO = chosen;

        yield return null;
    }

    GameObject Choose<T>(GameWorldElement firstTarget, List<T> possibleTargets) where T : GameWorldElement
    {
        if (possibleTargets.Count == 0) return null;
        if (getClosest)
        {
            // The 3D difference is converted to a Vector2 before SqrMagnitude, so Z is ignored in
            // the distance comparison.
            var x = possibleTargets.MinBy(t => Vector2.SqrMagnitude(t.transform.position - firstTarget.transform.position));
            return x.gameObject;
        }
        else
        {
            return RandomUtilities.ChooseOne(possibleTargets, false).gameObject;
        }
    }
}
