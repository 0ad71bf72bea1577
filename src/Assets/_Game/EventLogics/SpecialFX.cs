/*
 * Base component for particle effects that acts on every ParticleSystem among its children. When
 * enabled after the game is ready, it can stretch emitter shapes over a global area and applies
 * the current wind. FadeOut, Stop, Play and CleanDestroy are called from outside, and CleanDestroy
 * hands destruction to SpecialFXHandler.
 */
using UnityEngine;

public abstract class SpecialFX : MonoBehaviour
{
    public bool IsGlobal = false;
    public bool NoGlobalOnX = false;
    public bool NoGlobalOnY = false;
    public float WindMultiplier = 0f;

    public void FadeOut()
    {
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            ps.gameObject.AddComponent<FadeOutParticles>();
        }
    }

    public void CleanDestroy(bool instant = false)
    {
        SpecialFXHandler.CleanDestroyFX(this, instant);
    }

    public void Stop()
    {
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
        }
    }
    public void Play()
    {
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Play();
        }
    }

    public void OnEnable()
    {
        if (!Game.Ready)
        {
            return;
        }

        CheckScaling();
        ApplyWind(Game.I.WindHandler.WindForce);
    }

    /// <summary>
    /// Global effects get an emitter 40 wide and 30 deep; NoGlobalOnX or NoGlobalOnY keeps that
    /// axis's current size, and the middle axis becomes 1.
    /// </summary>
    private void CheckScaling()
    {
        if (IsGlobal)
        {
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                ParticleSystem.ShapeModule shape = ps.shape;
                float width = (NoGlobalOnX) ? shape.scale.x : 40;
                float height = (NoGlobalOnY) ? shape.scale.z : 30;
                shape.scale = new Vector3(width, 1, height);
            }
        }
    }

    public void ApplyWind(float windForce)
    {
        if (WindMultiplier == 0)
        {
            return;
        }
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            ParticleSystem.ForceOverLifetimeModule forceModule = ps.forceOverLifetime;
            // A module that is being switched on has its curves and multipliers zeroed first, so
            // only the x wind below applies; e.g. force 2 with multiplier 0.5 gives an xMultiplier
            // of 1.
            if (!forceModule.enabled)
            {
                forceModule.enabled = true;
                forceModule.x = 0;
                forceModule.y = 0;
                forceModule.z = 0;
                forceModule.xMultiplier = 0;
                forceModule.yMultiplier = 0;
                forceModule.zMultiplier = 0;
            }
            forceModule.xMultiplier = windForce * WindMultiplier;
            forceModule.enabled = true;
        }
    }
}
