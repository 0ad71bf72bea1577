/*
 * Holds the serializable settings of one noise layer: a terrain definition, an on/off flag, and
 * base values with random ranges for frequency, threshold, phase, off-centre focus and direction.
 */
using System;
using UnityEngine;

[Serializable]
public class MapNoiseLayer
{
    public TerrainDefinition TerrainDef;
    public bool enabled;
    public Vector2 freq;
    public Vector2 rndFreq;
    public float threshold;
    public float rndThreshold;
    public Vector2 phase;
    public bool randomPhase;
    public Vector2 offCenterFocus;
    public Vector2 rndOffCenterFocus;
    public Vector2 direction;
    public float directionFocus;
}
