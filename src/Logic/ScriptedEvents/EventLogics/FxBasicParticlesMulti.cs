/*
 * Applies one FXBasicParticlesParams component to every particle system in the array, using the
 * same steps as FXBasicParticles but inline for each system.
 */
using UnityEngine;

public class FXBasicParticlesMulti : ParameterizedFX
{
    public ParticleSystem[] pss;

    public override void UpdateParameters(GameObject parametersGo)
    {
        var pars = parametersGo.GetComponent<FXBasicParticlesParams>();

        foreach (var ps in pss)
        {
            var main = ps.main;
            var startColor = main.startColor;

            // Each system gets its own new Gradient; the parameters' keys are re-timed to 0.5 and
            // 1, so at least two colour keys are needed.
            startColor.gradientMax = new Gradient();
            startColor.gradientMax.mode = GradientMode.Fixed;

            startColor.gradientMax.colorKeys = new[]
            {
                new GradientColorKey(pars.gradient.colorKeys[0].color,
                    0.5f),
                new GradientColorKey(pars.gradient.colorKeys[1].color,
                    1f)
            };

            main.startColor = startColor;

            if (pars.material != null)
            {
                ps.GetComponent<ParticleSystemRenderer>().material = pars.material;
                ParticlesUtilities.AutoFixParticlesSize(ps);
            }

            var emission = ps.emission;
            // A positive amount sets the rate on each system; otherwise each keeps its prefab
            // rate.
            if (pars.amount > 0)
            {
                emission.rateOverTime = (float)pars.amount;
            }
        }
    }
}
