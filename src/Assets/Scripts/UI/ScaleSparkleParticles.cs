using UnityEngine;

/// <summary> Sparkles of a scale's colour: the particles under it take the scale's colour. </summary>
public class ScaleSparkleParticles : MonoBehaviour
{
    public ScaleDefinition ScaleDef { get; private set; }

    public void SetScaleDef(ScaleDefinition scaleDef)
    {
        ScaleDef = scaleDef;
        foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            var main = ps.main;
            main.startColor = scaleDef.CurrentColor;
        }
    }
}
