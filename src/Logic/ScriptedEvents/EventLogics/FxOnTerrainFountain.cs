/*
 * Particle fountain that applies the shared particle parameters, then an optional sprite from
 * FXOnTerrainFountainParams.
 */
using UnityEngine;

/// <summary>
/// Used by bugman's random events.
/// </summary>
public class FXOnTerrainFountain : FXBasicParticles
{
    public SpriteRenderer spriteRenderer;

    public override void UpdateParameters(GameObject parametersGo)
    {
        base.UpdateParameters(parametersGo);
        
        var pars = parametersGo.GetComponent<FXOnTerrainFountainParams>();

        // Without a sprite in the parameters, the renderer keeps its current sprite.
        if (pars.sprite != null)
            spriteRenderer.sprite = pars.sprite;
    }
}
