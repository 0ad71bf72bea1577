/*
 * Six kinds of effect a task can apply, four of them terrain changes.
 */
using UnityEngine;

public enum TaskEffectType
{
    Nothing,
    ChangeTerrain,
    RemoveTerrainAddition,
    RestoreTerrain,
    CustomAction,
    TransformTerrain
}
