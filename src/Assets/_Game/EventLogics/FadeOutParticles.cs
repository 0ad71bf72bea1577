using UnityEngine;

/// <summary> Fades the particle system it is added to out of sight, then stops it and removes itself. </summary>
[RequireComponent(typeof(ParticleSystem))]
public class FadeOutParticles : MonoBehaviour
{
    public float fadePeriod = 1f;

    private ParticleSystem ps;
    private Color startColor;
    private float t;

    private void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        startColor = ps.main.startColor.color;
    }

    private void Update()
    {
        t += Time.deltaTime / fadePeriod;
        var main = ps.main;
        Color c = startColor;
        c.a = startColor.a * Mathf.Clamp01(1f - t);
        main.startColor = c;
        if (t >= 1f)
        {
            ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            Destroy(this);
        }
    }
}
