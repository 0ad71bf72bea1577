/*
 * Adds a building special state to buildings on target terrains and adds its action value for each
 * target. A fixed one-second pause follows either each target or, when allTogether is set, only
 * the whole batch. Merged fast-turn animations skip all pauses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
 
public class SpecialStateTerrainEffect : TerrainEventEffect
{
    public bool allTogether;
    public BuildingSpecialStateDefinition bssDef;
    public const float REALIZATION_TIME = 1f;

    public override string[] TooltipParams => new string[3]
    {
        bssDef.GetPrettyName(false),
        bssDef.defaultTurnsDuration.ToString(),
        (ChancePerTarget * 100f).ToString("0")
    };

    /// <summary>
    /// A fixed key, independent of the base key.
    /// </summary>
    public override string Key => "lanebased_effect_building_ss";

    public override EffectType EffectType => EffectType.BuildingSS;

    public override List<MapTerrain> FilterTargets(List<MapTerrain> targets)
    {
        // Keeps only terrains with a non-task building that does not yet have this state.
        return targets.LWhere<MapTerrain>((System.Func<MapTerrain, bool>)(t => t.HasNonTaskBuilding() && !t.Building.HasSpecialState(this.bssDef)));
    }

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        for (int iTarget = 0; iTarget < targets.Count; ++iTarget)
        {
            MapTerrain target = targets[iTarget];
            if (target.HasBuilding())
                target.Building.AddSpecialState(this.bssDef, false);

            // Action value is added per target even when HasBuilding was false at this point.
            EventEffect.TotActionValue += this.bssDef.ActionValue;
            if (!TConfig.I.SuperFastPassTurn_MergeAnims && !allTogether)
                yield return new WaitForSeconds(SpecialStateTerrainEffect.REALIZATION_TIME);
        }
        if (!TConfig.I.SuperFastPassTurn_MergeAnims && allTogether)
            yield return new WaitForSeconds(SpecialStateTerrainEffect.REALIZATION_TIME);
    }

    public override float EstimatedActionValue(int nTargets) => nTargets * bssDef.ActionValue;
}
