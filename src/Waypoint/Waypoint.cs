/*
 * Represents one grid cell for pathfinding: integer indices, a world position and a walkability
 * flag, with a flattened cache index derived from the grid width.
 */
using UnityEngine;

public class Waypoint : GoContainer
{
    public int i;
    public int j;
    public Vector3 pos;
    public override int CacheIndex
    {
        get
        {
            // Row-major flattening: with gridSizeX 10, cell (3,2) maps to 3 + 2 * 10 = 23.
            return i + j * Grid.II.gridSizeX;
        }
    }

    /// <summary>
    /// Starts walkable; only SetWalkable changes it.
    /// </summary>
    bool walkable = true;

    public Waypoint(int i, int j, Vector3 pos) : base(null)
    {
        this.pos = pos;
        this.i = i;
        this.j = j;
    }

    public bool IsWalkable { get { return walkable; } }


    public Vector2 RoadPos
    {
        get { return Game.I.walkableGrid.RoadPos(this); }
    }

    public void SetWalkable(bool choice)
    {
        walkable = choice;
    }
    public override string ToString()
    {
        // Yields text like "(3,2) [W]", or "[U]" when not walkable.
        return string.Format("({0},{1}) [{2}]", i, j, walkable ? "W" : "U");
    }
}
