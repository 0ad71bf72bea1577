using System;
using UnityEngine;

/// <summary>
/// The root of the world: its position is the village origin (Game.WorldPos), where the grid's centre lies.
/// Repositioning brings it back to its anchor on the pixel grid, after the grid or the view changed.
/// </summary>
public class WorldReposition : MonoSingleton<WorldReposition>
{
    /// <summary> Where the village origin stands in the scene: where the world was first placed. </summary>
    [NonSerialized] private Vector3 anchor;
    [NonSerialized] private bool anchored;

    public void Reposition()
    {
        if (!anchored)
        {
            anchor = transform.position;
            anchored = true;
        }
        transform.position = ViewGrid.AlignWorld(anchor);
    }
}
