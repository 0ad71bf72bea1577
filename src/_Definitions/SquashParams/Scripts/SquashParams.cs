using System;
using UnityEngine;

// How an icon squashes when pulsed (SquashPP): the squash material, its amount over time, and the border's.
[Serializable]
public class SquashParams
{
    public Material baseMaterial;
    public Material squashMaterial;
    public float squashPeriod;
    public AnimationCurve squashCurve;
    public float squashValue;
    public AnimationCurve borderSquashCurve;
    public float borderSquashValue;
    public bool applyScale;
}
