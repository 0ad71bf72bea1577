/*
 * Selection states for terrain, from None at 0 through Reachable at 9.
 */
using UnityEngine;
using TMPro;


public enum TerrainSelectionState
{
    None, Neutral, White,
    Good, Bad,
    Unbuildable, Buildable, BuildableGood,
    Upgrade,
    Reachable,
}
