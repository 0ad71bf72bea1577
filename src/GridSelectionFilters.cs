/*
 * Turns inspector settings into a list of grid cells for an event selector, using the grid's size
 * and the controlled random source. Rows and columns resolve negative indexes against the grid
 * size or pick a random band; circles centre on start and end or on a random cell. Direction and
 * structure lanes pick a random band across the incoming side and trim it to a reach depth.
 * incomingDir is not serialized, so it must be set before GetSelection for those lane cases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which cells of the grid a GridTerrainEventSelector looks at: all, rows, columns, a circle, or a lane coming from a side.
/// Negative row/column indexes count from the far end (-1 is the last one).
/// </summary>
[Serializable]
public class GridSelectionFilters
{
    public GridSelectorType gridSelectorType;
    [Header("Rows / Columns")]
    public int start;
    public int end;
    public bool random = true; // row/col: a random band of (end + 1) lines; circle: around a random cell
    [Header("Circle")]
    public int radius;
    [Header("Direction / Structure")]
    [Range(0, 1)] public float sidePercentage;
    [Range(0, 1)] public float reachPercentage;
    public TerrainDefinition OuterTerrainRequired;
    public OutStructureDefinition OuterStructureRequired;
    [NonSerialized] public Direction incomingDir;

    public List<Cell> GetSelection()
    {
        Grid grid = Game.I.grid;
        switch (gridSelectorType)
        {
            case GridSelectorType.row:
            case GridSelectorType.col:
            {
                int size = gridSelectorType == GridSelectorType.row ? grid.gridSizeY : grid.gridSizeX;
                // Example: with 10 rows, start -1 becomes 9 and end -2 becomes 8.
                int s = start < 0 ? size + start : start;
                int e = end < 0 ? size + end : end;
                if (random)
                {
                    // With random, end is read as a length rather than an index: the start is
                    // drawn between 0 and size - end (at least 1), and the band spans end + 1
                    // lines.
                    s = CRandom.I.IntControlled(0, Mathf.Max(1, size - end));
                    e = s + end;
                }
                return EventSelectorHelper.SelectOnGrid(gridSelectorType, s, e);
            }
            case GridSelectorType.circle:
            {
                // Without random, start and end are read as the circle's centre i and j.
                int i = start, j = end;
                if (random)
                {
                    i = CRandom.I.IntControlled(0, grid.gridSizeX);
                    j = CRandom.I.IntControlled(0, grid.gridSizeY);
                }
                return EventSelectorHelper.SelectOnGrid(gridSelectorType, i, j, radius);
            }
            case GridSelectorType.direction:
            case GridSelectorType.structure:
            {
                bool vertical = incomingDir == Direction.N || incomingDir == Direction.S;
                int side = vertical ? grid.gridSizeX : grid.gridSizeY;
                int len = vertical ? grid.gridSizeY : grid.gridSizeX;
                // Example: sidePercentage 0.3 on a 10-cell side gives width 3, and the start is
                // drawn with upper bound 10 - 3 + 1 = 8.
                int width = Mathf.Clamp(Mathf.RoundToInt(sidePercentage * side), 1, side);
                int s = CRandom.I.IntControlled(0, side - width + 1);
                // Zero reachPercentage keeps the whole length; otherwise the reach is at least one
                // line, e.g. 0.25 of 12 gives 3.
                int reach = reachPercentage > 0 ? Mathf.Max(1, Mathf.RoundToInt(reachPercentage * len)) : len;
                List<Cell> lane = EventSelectorHelper.SelectOnGrid(gridSelectorType, s, s + width - 1, 0, incomingDir);
                // Cells at depth reach or more are dropped, keeping only the first reach lines
                // from the incoming side.
                lane.RemoveAll(c => DepthFromIncomingSide(c, grid) >= reach);
                return lane;
            }
            default:
                return EventSelectorHelper.SelectOnGrid(GridSelectorType.any);
        }
    }

    /// <summary>
    /// Depth 0 is the line on the incoming edge; coming from N that is the top row, j = gridSizeY -
    /// 1.
    /// </summary>
    int DepthFromIncomingSide(Cell c, Grid grid)
    {
        switch (incomingDir)
        {
            case Direction.N: return grid.gridSizeY - 1 - c.j;
            case Direction.S: return c.j;
            case Direction.E: return grid.gridSizeX - 1 - c.i;
            default: return c.i;
        }
    }
}
