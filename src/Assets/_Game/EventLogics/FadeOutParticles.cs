/*
 * Each frame t advances from 0 towards 1 over fadePeriod seconds; new particles get the start
 * alpha scaled by 1 - t, and living ones have their alpha capped at that value. At t = 1 the
 * system stops and clears.
 */
using UnityEngine;

/// <summary> Fades the particle system it is added to out of sight, then stops it and removes itself. </summary>
[RequireComponent(typeof(ParticleSystem))]
public class FadeOutParticles : MonoBehaviour
{
    public float fadePeriod = 1f;

    private ParticleSystem ps;
    private Color startColor;
    private float t;
    private ParticleSystem.Particle[] particles;

    private void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        // Read once, so each frame scales the original alpha rather than compounding.
        startColor = ps.main.startColor.color;
    }

    private void Update()
    {
        t += Time.deltaTime / fadePeriod;
        var main = ps.main;
        Color c = startColor;
        c.a = startColor.a * Mathf.Clamp01(1f - t);
        main.startColor = c;
        // The buffer is reallocated only when maxParticles outgrows it.
        if (particles == null || particles.Length < main.maxParticles)
            particles = new ParticleSystem.Particle[main.maxParticles];
        int count = ps.GetParticles(particles);
        // Start alpha 1 at t 0.2 gives 0.8, a cap of 204.
        byte cap = ((Color32)c).a;
        for (int i = 0; i < count; i++)
        {
            Color32 pc = particles[i].startColor;
            if (pc.a > cap)
            {
                pc.a = cap;
                particles[i].startColor = pc;
            }
        }
        ps.SetParticles(particles, count);
        if (t >= 1f)
        {
            ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            Destroy(this);
        }
    }
}
