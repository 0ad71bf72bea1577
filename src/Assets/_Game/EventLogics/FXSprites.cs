/*
 * Applies sprite-particle parameters: the count becomes the emission rate per second, and the
 * given material replaces the particle renderer's material.
 */
using UnityEngine;

public class FXSprites : ParameterizedFX
{
    public ParticleSystem ps;
    public override void UpdateParameters(GameObject parametersGo)
    {
        FXSpritesParams pars = parametersGo.GetComponent<FXSpritesParams>();
        ParticleSystem.EmissionModule emission = ps.emission;
        emission.rateOverTime = pars.number;
        ps.GetComponent<ParticleSystemRenderer>().material = pars.spriteMaterial;
    }
}
