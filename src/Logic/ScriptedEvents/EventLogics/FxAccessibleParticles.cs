/*
 * Particle effect that can swap in fixed white-to-yellow colours when the blood option is disabled
 * and the effect is flagged as bloody.
 */
using UnityEngine;

public class FXAccessibleParticles : FXBasicParticles
{
    public bool IsBloody;
    public bool IsVomity;
    public bool IsShitty;

    public override void UpdateParameters(GameObject parametersGo)
    {
        base.UpdateParameters(parametersGo);

        // Runs after the base pass so it overrides the parameters' colours, even when no
        // parameters component was found; only the two colour keys survive ApplyGradient.
        if (OConfig.Instance.disableBlood && IsBloody)
        {
            ApplyGradient(ps, new Gradient()
            {
                mode = GradientMode.Fixed,
                alphaKeys = new []
                {
                    new GradientAlphaKey(1,0), 
                    new GradientAlphaKey(1,1),
                    
                },
                colorKeys = new []
                {
                    new GradientColorKey(Color.white,0),  
                    new GradientColorKey(Color.yellow, 0.5f),
                    
                }
            });
        }
    }
}
