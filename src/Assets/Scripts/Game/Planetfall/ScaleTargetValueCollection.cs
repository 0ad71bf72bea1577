using System;
using UnityEngine;

/// <summary>
/// A threat scenario, one of the children of the ScalesHandler: the classes that lead it and, for each scale,
/// the curve of its target value over the game (0..1 of the max, on the game's timeline)
/// </summary>
public class ScaleTargetValueCollection : MonoBehaviour
{
    [Serializable]
    public class ScaleTargetCurve
    {
        public ScaleDefinition scale;
        public TimelineCurve curve;
    }

    public EventClass BootstrapClass;
    public EventClass SecondClass;
    public EventClass BossClass;
    public bool TemperatureScenario;
    public ScaleTargetCurve[] scaleCurves;

    /// The curve of the scale, null if the scenario has none for it
    public TimelineCurve GetParams(ScaleDefinition scale)
    {
        if (scaleCurves == null) return null;
        foreach (ScaleTargetCurve sc in scaleCurves)
        {
            if (sc.scale == scale) return sc.curve;
        }
        return null;
    }
}
