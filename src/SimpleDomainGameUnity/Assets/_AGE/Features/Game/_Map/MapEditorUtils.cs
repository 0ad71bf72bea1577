/*
 * Edge kinds for roads and for terrain, each numbered from 0.
 */
using UnityEngine;



public enum RoadEdgeType
{
    Road,
    Border,
    Wall
}

public enum TerrainEdgeType
{
    None,
    Water,
    Hole,
    Abyss,
    High
}
