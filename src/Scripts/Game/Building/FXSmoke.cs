using UnityEngine;

/// <summary> The smoke rising from a building: its particles' rate and colours come from the building's definition. </summary>
public class FXSmoke : SpecialFX
{
    public void SetSmokeParameters(int rate, Gradient gradient)
    {
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
        {
            var emission = ps.emission;
            emission.enabled = rate > 0;
            emission.rateOverTime = rate;
            var main = ps.main;
            main.startColor = new ParticleSystem.MinMaxGradient(gradient);
        }
    }
}
