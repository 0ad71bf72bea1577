/*
 * Marks every target terrain unbuildable and then yields once. Revert marks those terrains
 * buildable again, whatever their state was before Perform.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class UnbuildableTerrainEffect : TerrainEventEffect
{
    public override EffectType EffectType => EffectType.TerrainUnbuildable;

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        foreach (MapTerrain target in targets)
            target.SetUnbuildable();

        yield return null;
    }

    public override void Revert(List<MapTerrain> targets)
    {
        foreach (MapTerrain target in targets)
            target.SetBuildable();
    }
}
