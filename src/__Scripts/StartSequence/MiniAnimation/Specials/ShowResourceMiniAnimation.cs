/*
 * Sets the look of a visual resource. With CreateNew, it takes one from the resource pool, adds it
 * to the target resources and places it on a random pivot of the shared target's terrain.
 * Otherwise it reuses the first target resource and its current definition. A new resource's type
 * comes from the parent effect's first chosen resource or a random pick from the filters.
 */
using System.Collections;
using System.Collections.Generic;
using Cat;
using UnityEngine;

public class ShowResourceMiniAnimation : AbstractMiniAnimation
{
    public bool CreateNew = true;
    [Header("Parameters")]
    public bool GetFiltersFromEffect;
    public VisualResource.ShowMode ShowMode;
    public ResourceSelectionFilters resFilters;
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {

        VisualResource res;

        ResourceType resType = null;
        if (CreateNew)
        {
            res = Game.I.itemsHandler.Resources.Take();
            res.SetActive(true);

            if (GetFiltersFromEffect)
            {
                resType = GetComponentInParent<ResourceAtPipoEffect>().ActualChosenResources[0];
            }
            else
            {
                resType = RandomUtilities.ChooseOne(resFilters.GetFromAll(), true);
            }

            // Steps that read targetResources[0] only use this new resource if the list was empty
            // before it was added.
            data.targetResources.Add(res);
            var mapTerrain = data.sharedTargetGO.GetComponent<MapTerrain>();
            var vals = RandomUtilities.ChooseOne(mapTerrain.GetPivots(), false);
            mapTerrain.SetOnPivot(res.transform, vals.element, 0.01f);

        }
        else
        {

            res = data.targetResources[0];
            resType = res.ResDef;
        }



        res.Set(resType, ShowMode);

        yield break;

    }
}
