using System;
using UnityEngine;

/// <summary>
/// World color settings with flags for which parts apply and a blending weight.
/// </summary>
[Serializable]
public class WorldColorData : DayColorHandler.WorldColorTarget
{
    public bool affectsWorldColor;
    public bool useMinLighting;
    public bool useMaxLighting;
    public bool useHue = true;
    public bool useSaturation = true;
    public bool useCurves = true;
    public float weight = 1f;

    public WorldColorData()
    {
        saturation = 1f;
        hue = Color.white;
        rCurve = new AnimationCurve();
        gCurve = new AnimationCurve();
        bCurve = new AnimationCurve();
        minLighting = 0f;
        maxLighting = 1f;
    }
}
