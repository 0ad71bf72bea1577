using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The material side of GameVisualElement: pulsing sprites with the pulse materials of MaterialHelper.
public partial class GameVisualElement
{
    public const float PULSE_PERIOD = 0.25f;

    [NonSerialized] private Dictionary<Renderer, Material> materialsBeforePulse;

    private Dictionary<Renderer, Material> MaterialsBeforePulse => materialsBeforePulse ??= new Dictionary<Renderer, Material>();

    /// <summary> Gives the renderer another material until ResetPulseMaterial, keeping the one it had. </summary>
    public void AssignTemporaryMaterial(Renderer r, Material mat)
    {
        if (r == null) return;
        if (!MaterialsBeforePulse.ContainsKey(r)) MaterialsBeforePulse[r] = r.sharedMaterial;
        r.sharedMaterial = mat;
    }

    public void PulseMaterial(Renderer r, PulseColor color)
    {
        if (color == PulseColor.NONE) ResetPulseMaterial(r);
        else AssignTemporaryMaterial(r, Game.I.materialHelper.GetPulseMaterial(color));
    }

    public void ResetPulseMaterial(Renderer r)
    {
        if (r == null || !MaterialsBeforePulse.TryGetValue(r, out var mat)) return;
        r.sharedMaterial = mat;
        MaterialsBeforePulse.Remove(r);
    }

    /// <summary> Flashes the renderer nPulses times in the pulse colour, then leaves it in endColor (NONE: its own material). </summary>
    public IEnumerator PulseMaterialCO(Renderer r, PulseColor color, PulseColor endColor = PulseColor.NONE, float delay = 0f, int nPulses = 1, bool resetAtEnd = true)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        for (int i = 0; i < nPulses; i++)
        {
            PulseMaterial(r, color);
            yield return new WaitForSeconds(PULSE_PERIOD);
            ResetPulseMaterial(r);
            if (i < nPulses - 1) yield return new WaitForSeconds(PULSE_PERIOD);
        }
        if (endColor != PulseColor.NONE) PulseMaterial(r, endColor);
        else if (resetAtEnd) ResetPulseMaterial(r);
    }
}
