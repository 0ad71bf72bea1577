/*
 * A terrain trait that can carry a scale gem resource and can stop production on its terrain. It
 * counts as masked when it has a mask sprite.
 */
using UnityEngine;

// A trait of terrains (definitions and dynamic ones on map cells)
public class TerrainTrait : ParameterizableTraitDefinition
{
    [Header("Terrain Trait")]
    public Resource scaleGem;
    public bool preventsProduction;

    public override TraitType TraitType => TraitType.Terrain_Trait;

    public override GameDefinitionType AssignedToType { get => GameDefinitionType.TerrainDefinition; }

    public override bool isMasked => maskSprite != null;

    /// <summary>
    /// A scale gem counts only when the resource, its type and a nonzero max are all present.
    /// </summary>
    public bool HasScaleGem => scaleGem != null && scaleGem.type != null && scaleGem.max != 0;

    public Resource ScaleGem => scaleGem;

    public bool CanProduce()
    {
        return !preventsProduction;
    }
}
