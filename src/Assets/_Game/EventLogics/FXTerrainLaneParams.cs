/*
 * Inspector settings for the terrain lane: tint, particle prefabs, head style, elastic motion,
 * crash behaviour, and a speed multiplier defaulting to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class FXTerrainLaneParams : EventLogicParams
{
    public Gradient gradient;
    public GameObject overParticlesPrefab;
    public bool useSoftHead;
    public Color backColor = Color.white;
    public bool elastic;
    public float elasticReach;
    public bool crashing;
    public GameObject crashingParticlesPrefab;

    public float speedMultiplier = 1;
}
