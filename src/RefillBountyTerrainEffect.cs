/*
 * Adds Amount creatures to each target terrain and the same amount to EventEffect.TotActionValue
 * per target. It first filters out terrains that cannot take the full refill.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class RefillBountyTerrainEffect : TerrainEventEffect
{
    public int Amount = 3;

    public override EffectType EffectType => EffectType.TerrainMorph;

    public override int EffectValue => Amount;

    public override string[] TooltipParams
    {
        get
        {
            return new string[1]{ Amount.ToString() };
        }
    }

    public override List<MapTerrain> FilterTargets(List<MapTerrain> targets)
    {
        List<MapTerrain> mapTerrainList = base.FilterTargets(targets);
        // Walks backwards so that RemoveAt never shifts entries that are still to be visited.
        for (int index = mapTerrainList.Count - 1; index >= 0; --index)
        {
            MapTerrain mapTerrain = mapTerrainList[index];
            // A terrain is kept only if it spawns creatures and has room for all of Amount. For
            // example, with max 5 and Amount 3, 2 current creatures stays and 3 is dropped.
            if (mapTerrain.MaxNumberToSpawn <= 0 || mapTerrain.NCurrentlySpawnedCreatures > mapTerrain.MaxNumberToSpawn - this.Amount)
                mapTerrainList.RemoveAt(index);
        }
        return mapTerrainList;
    }

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        for (int index = 0; index < targets.Count; ++index)
        {
            targets[index].AddCreatures(Amount);
            EventEffect.TotActionValue += Amount;
        }

        yield break;
    }
}
