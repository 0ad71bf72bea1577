using UnityEngine;

/// <summary>
/// Custom-adjusts values for a specific use (avalanche FX).
/// 
/// This FX is not used anywhere else in the game so at least it's
/// quite contained!
/// 
/// </summary>
public class FXAvalanche : FXBasicParticlesMulti
{
    public ParticleSystem mainPs;
    
    public override void UpdateParameters(GameObject parametersGo)
    {
        base.UpdateParameters(parametersGo);

        FXAvalancheParams extraParams = 
            parametersGo.GetComponent<FXAvalancheParams>();

        var emission = mainPs.emission;
        emission.rateOverTimeMultiplier = extraParams.rate;

        var main = mainPs.main;
        main.startLifetime = 1.1f + extraParams.targetRowFromAbove * 0.1f;
    }
}
