/*
 * Finds the inner map terrains that match adjacentTerrainFilters and keeps their cells in
 * AdjCells. It gathers each distinct terrain on the ring of cells around them, then narrows that
 * set by terrainSelectionFilters. If a TerrainEventLogic sits on the same object, the set is also
 * narrowed by what its effects accept. Select then picks from the result through SelectNumber with
 * 1.
 */
using System.Collections.Generic;

/// <summary>
/// Selects terrains (matching terrainSelectionFilters) next to a terrain matching adjacentTerrainFilters
/// </summary>
public class AdjacentToTerrainTerrainEventSelector : TerrainEventSelector
{
    public TerrainSelectionFilters adjacentTerrainFilters = new TerrainSelectionFilters();

    /// The cells of the terrains the targets are next to, from the last selection
    [System.NonSerialized]
    public List<Cell> AdjCells = new List<Cell>();

    public override List<MapTerrain> GetPossibleTargets()
    {
        AdjCells = adjacentTerrainFilters.ApplyFilters(Game.I.mapController.GetAllInnerTerrains()).ConvertAll(EventSelectorHelper.TerrainToCell);
        List<MapTerrain> terrains = new List<MapTerrain>();
        for (int i = 0; i < AdjCells.Count; i++)
        {
            foreach (Cell c in EventSelectorHelper.SelectAroundCell(AdjCells[i], 1, false))
            {
                MapTerrain t = EventSelectorHelper.CellToTerrain(c);
                // Cells without a terrain are skipped, and a terrain next to two matches is added
                // only once.
                if (t != null && !terrains.Contains(t)) terrains.Add(t);
            }
        }

        terrains = terrainSelectionFilters.ApplyFilters(terrains);
        if (GetComponent<TerrainEventLogic>() != null)
        {
            terrains = GetComponent<TerrainEventLogic>().FilterTargetsOnEffects(terrains, out string _);
        }
        return terrains;
    }

    public override List<MapTerrain> Select(bool checkOnly)
    {
        return EventSelectorHelper.SelectNumber(GetPossibleTargets(), this, 1);
    }

    public override string GetFiltersText(bool plural = false)
    {
        string filters = terrainSelectionFilters.GetPrettyName(false);
        // The leading space lets the text follow other words; with no filters the result is an
        // empty string.
        return filters.IsNullOrEmpty() ? string.Empty : " " + filters;
    }
}
