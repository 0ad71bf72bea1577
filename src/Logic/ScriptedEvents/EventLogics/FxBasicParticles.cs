/*
 * Applies an event's FXBasicParticlesParams to one particle system: start colours from a two-key
 * gradient, then an optional material and an optional emission rate.
 */
using UnityEngine;

public class FXBasicParticles : ParameterizedFX
{
    public ParticleSystem ps;

    public static void ApplyGradient(ParticleSystem ps, 
        Gradient gradient)
    {
        var main = ps.main;
        var startColor = main.startColor;
        
        var gm = new Gradient();
        gm.mode = GradientMode.Fixed;

        // Only the first two colour keys are read, and they are re-timed to 0.5 and 1, so the
        // source gradient needs at least two keys; its alpha keys and key times are dropped.
        gm.colorKeys = new[]
        {
            new GradientColorKey(gradient.colorKeys[0].color,
                0.5f), 
            new GradientColorKey(gradient.colorKeys[1].color,
                1f)
        };

        startColor.gradientMax = gm;

        // MinMaxGradient is a struct, so the edited copy must be assigned back to take effect.
        main.startColor = startColor;
    }

    public override void UpdateParameters(GameObject parametersGo)
    {
        var pars = parametersGo.GetComponent<FXBasicParticlesParams>();
        
        // Without a parameters component on the given object nothing is changed.
        if (!pars) return;

        ApplyGradient(ps, pars.gradient);
        
        if (pars.material != null)
        {
            ps.GetComponent<ParticleSystemRenderer>().material = pars.material;
            ParticlesUtilities.AutoFixParticlesSize(ps);
        }

        var emission = ps.emission;
        
        // Zero or negative amounts leave the prefab's own emission rate in place.
        if (pars.amount > 0)
        {
            emission.rateOverTime = (float)pars.amount;
        }
    }
}
