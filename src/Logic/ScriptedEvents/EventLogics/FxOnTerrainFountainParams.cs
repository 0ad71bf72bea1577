/*
 * Parameters for FXOnTerrainFountain, adding the sprite it shows to the shared particle settings.
 */
using UnityEngine;

public class FXOnTerrainFountainParams : FXBasicParticlesParams
{
    public Sprite sprite;
}
