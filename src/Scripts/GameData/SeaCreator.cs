using System;
using UnityEngine;

/// <summary>
/// The sea around the map: the colour of its water and of its waves, which events can change for a while
/// (from a terrain definition's colours) before the usual colours come back.
/// </summary>
public class SeaCreator : MonoSingleton<SeaCreator>
{
    public SpriteRenderer[] seaRenderers;
    public SpriteRenderer[] waveRenderers;
    public Color defaultBaseColor = Color.white;
    public Color defaultWaveColor = Color.white;

    [NonSerialized] public Color currentBaseColor;
    [NonSerialized] public Color currentWaveColor;

    /// <summary> Colours the sea; with asDefault the colours become the ones the sea goes back to. </summary>
    public void SetSeaColor(Color baseColor, Color waveColor, bool asDefault)
    {
        if (asDefault)
        {
            defaultBaseColor = baseColor;
            defaultWaveColor = waveColor;
        }
        currentBaseColor = baseColor;
        currentWaveColor = waveColor;
        foreach (var r in seaRenderers) r.color = baseColor;
        foreach (var r in waveRenderers) r.color = waveColor;
    }

    public void RestoreSeaColor()
    {
        SetSeaColor(defaultBaseColor, defaultWaveColor, false);
    }

    /// <summary> Gives the sea the colours of a terrain (its base and detail colours). </summary>
    public void ApplyFrom(TerrainDefinition def)
    {
        SetSeaColor(def.baseColor, def.detailColor, false);
    }
}
