/*
 * Selects terrain targets from every inner map terrain that passes the terrain filters and, when a
 * TerrainEventLogic is attached, its effect filter.
 */
using System.Collections.Generic;
using Cat;
using UnityEngine;
using Random = UnityEngine.Random;

public class RandomTerrainEventSelector : TerrainEventSelector
{
    public int chainedRange = 1;
    public bool forceAllOnFirstTurn = false;

    public override List<MapTerrain> GetPossibleTargets()
    {
        List<MapTerrain> terrains = Game.I.mapController.GetAllInnerTerrains();
        terrains = terrainSelectionFilters.ApplyFilters(terrains);
        if (GetComponent<TerrainEventLogic>() != null)
        {
            string cannotActivateReason;
            terrains = GetComponent<TerrainEventLogic>().FilterTargetsOnEffects(terrains, out cannotActivateReason);
        }

        Cat.Debug.Log($"[THREAT] [SELECT] - Selected Terrains: {terrains.Count}");
        return terrains;
    }

    public override List<MapTerrain> Select(bool checkOnly)
    {
        List<MapTerrain> list = GetPossibleTargets();
        // With forceAllOnFirstTurn set, turn 1 returns every candidate without narrowing. From
        // turn 2, or without the flag, the count rules apply with chainedRange.
        if (!forceAllOnFirstTurn || Game.CurrentTurn > 1)
        {
            list = EventSelectorHelper.SelectNumber(list, this, chainedRange);
        }

        return list;
    }

    public override string GetFiltersText(bool plural = false) 
    {
        // Empty filter text yields an empty string rather than a lone space.
        string filters = terrainSelectionFilters.GetPrettyName(false);
        if (filters.IsNullOrEmpty())
        {
            return string.Empty;
        }

        return " " + filters;
    }
}
