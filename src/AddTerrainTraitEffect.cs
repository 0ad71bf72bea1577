/*
 * Gives each target terrain a dynamic trait built from the configured trait and parameters; Revert
 * removes a trait built from the same pair.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class AddTerrainTraitEffect : TerrainEventEffect
{
    public TerrainTrait trait;
    public int[] parameters;

    public override string[] TooltipParams => new string[1]{ this.trait.GetPrettyName(false) };

    public override EffectType EffectType => EffectType.TerrainTrait;

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        foreach (MapTerrain target in targets)
            target.AddDynamicTrait(new ParameterizedTrait((TraitDefinition) this.trait, this.parameters));

        // Yields a single null step, only after every target has been changed.
        yield return null;
    }

    public override void Revert(List<MapTerrain> targets)
    {
        foreach (MapTerrain target in targets)
            target.RemoveDynamicTrait(new ParameterizedTrait((TraitDefinition) this.trait, this.parameters));
    }
}
