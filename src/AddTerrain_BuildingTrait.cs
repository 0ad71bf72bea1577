/*
 * A building trait whose display target is the pretty name of its terrain selection filters, with
 * isMasked set to true.
 */
using UnityEngine;

public class AddTerrain_BuildingTrait : BuildingTrait
{
    public TerrainSelectionFilters terrainFilters;



    public override string EffectName => "addterrain";
    protected override string TargetName(int[] pars) {
        return terrainFilters.GetPrettyName();
    }


    public override bool isMasked => true;
}
