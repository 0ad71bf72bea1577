/*
 * Selects terrain targets from a grid-shaped region such as rows, columns or a lane from one map
 * side. For direction and structure selectors it first gathers the qualifying sides and picks one
 * at random. It stores that side on the selection filters and the lane effect before reading the
 * region from gridSelectionFilters.GetSelection. Candidates then pass the terrain filters and,
 * when a TerrainEventLogic is attached, its effect filter; Select narrows them with chain range 1.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GridTerrainEventSelector : TerrainEventSelector
{
    public GridSelectionFilters gridSelectionFilters = new GridSelectionFilters();
    private List<Direction> papableDirections = new List<Direction>();

    public override bool CheckSelectionAvailable(out string error)
    {
        error = string.Empty;
        // Only the direction type is checked here; structure selectors gather their directions
        // later, in GetPossibleTargets.
        if (gridSelectionFilters.gridSelectorType == GridSelectorType.direction)
        {
            // in case of directional selection, check the outer terrain directions
            bool ret = GatherDirections();
            if (!ret)
            {
                error = "No papable directions";
            }

            return ret;
        }

        return true;
    }

    private bool GatherDirections()
    {
        papableDirections.Clear();


        // Casts 0 to 3 to Direction for the four sides. A required outer terrain definition takes
        // precedence over a required structure, and with neither set every side qualifies.
        for (int i = 0; i < 4; i++)
        {
            MapOuterTerrain t = Game.I.mapController.GetOuterTerrain((Direction)i);
            if (gridSelectionFilters.OuterTerrainRequired != null)
            {
                if (t.Definition == gridSelectionFilters.OuterTerrainRequired)
                {
                    papableDirections.Add((Direction)i);
                }
            }
            else if (gridSelectionFilters.OuterStructureRequired != null)
            {
                if (t.Structure != null && t.Structure.Definition == gridSelectionFilters.OuterStructureRequired)
                {
                    papableDirections.Add((Direction)i);
                }
            }
            else
            {
                papableDirections.Add((Direction)i);
            }
        }

        return papableDirections.Count > 0;
    }

    public override List<MapTerrain> GetPossibleTargets()
    {
        if (gridSelectionFilters.gridSelectorType == GridSelectorType.direction || gridSelectionFilters.gridSelectorType == GridSelectorType.structure)
        {
            if (!GatherDirections())
            {
                return new List<MapTerrain>();
            }

            var dir = papableDirections.ChooseOne();
            gridSelectionFilters.incomingDir = dir;
            GetComponentInChildren<TerrainLaneFXMiniAnimation>().IncomingDirection = dir;
            // The lane reach scales with the grid length along the incoming axis, so
            // reachPercentage 0.5 on a 10-cell axis gives 5.
            int gridLen = (dir == Direction.N || dir == Direction.S) ? Grid.GRID_SIZE_Y : Grid.GRID_SIZE_X;
            GetComponentInChildren<FXTerrainLaneParams>().elasticReach = gridSelectionFilters.reachPercentage * gridLen;
        }

        List<MapTerrain> terrains = EventSelectorHelper.CellsToTerrains(gridSelectionFilters.GetSelection());
        terrains = terrainSelectionFilters.ApplyFilters(terrains);
        if (GetComponent<TerrainEventLogic>() != null)
        {
            string cannotActivateReason;
            terrains = GetComponent<TerrainEventLogic>().FilterTargetsOnEffects(terrains, out cannotActivateReason);
        }

        return terrains;
    }

    public override List<MapTerrain> Select(bool checkOnly)
    {
        return EventSelectorHelper.SelectNumber(GetPossibleTargets(), this, 1);
    }
}
