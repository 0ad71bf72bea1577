/*
 * Rain effect that applies the shared particle parameters, then switches thunder and lightning on
 * or off from FXRainParams.
 */
using UnityEngine;

/// <summary>
/// Used by rain events.
/// </summary>
public class FXRain : FXBasicParticles
{
    private FXRainParams pars;
    public FXThunders thunders;

    public override void UpdateParameters(GameObject parametersGo)
    {
        base.UpdateParameters(parametersGo);

        pars = parametersGo.GetComponent<FXRainParams>();

        // The thunder component runs only when thunder is requested; lightning strikes are a
        // separate flag on it.
        thunders.enabled = pars.withThunders;
        thunders.spawnThunderstrikes = pars.withLightnings;
    }
}
