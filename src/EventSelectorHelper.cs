/*
 * Stateless selection toolkit for the event selectors: grid queries that return cells, conversions
 * between cells, terrains and buildings, lookups of creatures housed in or working in buildings,
 * and minimum-distance checks. The count rules sit in SelectNumber. It routes either to
 * SelectChained, which grows clustered picks through Game.I.grid.GetClump, or to
 * SelectNumberGeneric, which resolves select_all, a percentage or a fixed amount and hands the
 * random, priority-aware draw to SelectNumberFixed. Amounts come from the EventSelector's Actual*
 * methods evaluated at its SelectionThreat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Purely static methods that are used by the Event Selectors
/// </summary>
public class EventSelectorHelper
{
    #region helpers
    /// <summary>
    /// Get all the cells inside the given row indexes
    /// </summary>
    public static List<Cell> SelectRowsOnGrid(int startIndex, int endIndex)
    {
        // Builds a new list from the grid's rows, so callers can filter or remove items on the
        // result.
        return new List<Cell>(Game.I.grid.GetCellRows(startIndex, endIndex));
    }

    /// <summary>
    /// Get all the cells inside the given column indexes
    /// </summary>
    public static List<Cell> SelectColumnsOnGrid(int startIndex, int endIndex)
    {
        return new List<Cell>(Game.I.grid.GetCellColumns(startIndex, endIndex));
    }

    /// <summary>
    /// Get all cells on the grid
    /// </summary>
    /// <returns></returns>
    public static List<Cell> SelectAllGridCells()
    {
        return new List<Cell>(Game.I.grid.GetAllCellsArray());
    }

    /// <summary>
    /// Get cells from a circle of radius formated with this syntax (row, column, radius, withCenter)
    /// </summary>
    public static List<Cell> SelectCircleOnGrid(int iTarget, int jTarget, int radius, bool selfToo)
    {
        return Game.I.grid.GetNeighboursNewList(Game.I.grid.GetCellAt(iTarget, jTarget), radius, 0, false, selfToo);
    }

    public static List<Cell> SelectAroundCell(Cell cell, int radius, bool selfToo)
    {
        // Passes the cell's i and j, which SelectCircleOnGrid takes as the centre's row and
        // column.
        return SelectCircleOnGrid(cell.i, cell.j, radius, selfToo);
    }

    /// <summary>
    /// Returns null when selectorType matches none of the cases. The circle case reuses startIndex
    /// and endIndex as the centre's row and column and always includes the centre. Direction and
    /// structure pick columns for N or S and rows for any other direction.
    /// </summary>
    public static List<Cell> SelectOnGrid(GridSelectorType selectorType, int startIndex = 0, int endIndex = 0, int radius = 0, Direction dir = Direction.N)
    {
        List<Cell> selection = null;
        switch (selectorType)
        {
            case GridSelectorType.any:
                selection = SelectAllGridCells();
                break;
            case GridSelectorType.row:
                selection = SelectRowsOnGrid(startIndex, endIndex);
                break;
            case GridSelectorType.col:
                selection = SelectColumnsOnGrid(startIndex, endIndex);
                break;
            case GridSelectorType.circle:
                selection = SelectCircleOnGrid(startIndex, endIndex, radius, true);
                break;
            case GridSelectorType.direction:
            case GridSelectorType.structure:
                if (dir == Direction.N || dir == Direction.S)
                {
                    selection = SelectColumnsOnGrid(startIndex, endIndex);
                }
                else
                {
                    selection = SelectRowsOnGrid(startIndex, endIndex);
                }
                break;
        }

        return selection;
    }

    public static List<Building> SelectNumber(List<Building> allList, EventSelector eventSelector, List<Building> priority1 = null, List<Building> priority2 = null, List<Building> priority3 = null)
    {
        if (allList.Count == 0)
        {
            return allList;
        }

        if (eventSelector.select_chained)
        {
            // Chained building selection always uses a jump range of 2. It maps each building to
            // its terrain's cell, and maps back through that terrain's ActualBuilding.
            return SelectChained(2, allList, priority1, priority2, priority3, eventSelector, b => b.terrain.cell, c => CellToTerrain(c).ActualBuilding);
        }

        return SelectNumberGeneric(allList, eventSelector, priority1, priority2, priority3);
    }

    /// <summary>
    /// Builds the result from clumps: it picks a random element of the current list and asks
    /// GetClump for n cells around it with jumpRange, accepting only cells of allList that are not
    /// yet chosen. It repeats until at least minTargets are held, moving from priority1 to
    /// priority2 to priority3 as each runs dry. A pass can add a whole clump, so the total may
    /// exceed n and is trimmed at the end.
    /// </summary>
    public static List<T> SelectChained<T>(int jumpRange,
        List<T> allList, List<T> priority1, List<T> priority2, List<T> priority3,
        EventSelector eventSelector,
        Func<T, Cell> toCell, Func<Cell, T> fromCell)
    {
        int minTargets = eventSelector.ActualMinimumTargets(eventSelector.SelectionThreat);

        // we'll use this to store all the selected items along the chain
        List<T> resultList = new List<T>();

        List<T> currentList = allList;

        // which selection level we are in (1, 2, 3) -> but 0 if we have no priorities (simple selection)
        int priorityLevel = 0;

        // if at least one priority list exists, start from the highest priority list
        bool splitSelection = false;
        if (priority1.HasElements())
        {
            priorityLevel = 1;
            currentList = priority1;
            splitSelection = true;
        }

        // The count is ActualSelectionN, or for percent-based selectors the ceiling of that
        // percent of allList (10 items at 0.25 give 3). Either way it is raised to minTargets.
        int n = eventSelector.ActualSelectionN(eventSelector.SelectionThreat);
        if (eventSelector.IsPercentBased)
        {
            n = GetPercent(allList.Count,
                eventSelector.ActualSelectionPercent(eventSelector.SelectionThreat,
                    eventSelector.RelatedEventLogic.eventDefinition.AffectedByVillageSize));
        }

        if (n < minTargets)
        {
            n = minTargets;
        }

        // random JIC - it should never actually loop
        int safeCount = 500;
        // The loop ends in three ways: once resultList is non-empty and holds at least minTargets,
        // when the usable lists are exhausted, or by throwing after 500 passes. With minTargets 0
        // or 1, a single non-empty clump ends it.
        while (true)
        {
            // if this is the case, there's probably not enough selected targets in the list - at worst there are none
            if (resultList.Count == 0 || resultList.Count < minTargets)
            {
                // if current list (priority1, priority2, priority3) is empty, refresh
                if (currentList.Count == 0)
                {
                    try
                    {
                        // switch to the next priority level if it exists
                        if (splitSelection && priorityLevel == 1 && priority2.HasElements())
                        {
                            priorityLevel = 2;
                            currentList = priority2;
                        }
                        else if (splitSelection &&
                                 (priorityLevel == 2 || priorityLevel == 1 && !priority2.HasElements()) &&
                                 priority3.HasElements())
                        {
                            priorityLevel = 3;
                            currentList = priority3;
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // issues have been reported with error handling here, so we're trying this out
                        UnityEngine.Debug.LogError($"SelectChained exception just in case: {e.Message}");
                        break;
                    }
                }

                // pick one element in the current list and select the current minSelection count in the chain around that element
                T randomElement = currentList.ChooseOne();
                // The predicate compares cells, so a cell is available only if some item of
                // allList maps to it and no already chosen item does.
                List<T> selection =
                    Game.I.grid.GetClump(toCell(randomElement), n, c => allList.Any(t => toCell(t) == c) && !resultList.Any(t => toCell(t) == c), jumpRange)
                        .ConvertAll(c => fromCell(c));

                // append all selected elements to the result list
                resultList.AddRange(selection);

                // remove auto-selected terrains from the current level list so that their neighbours don't select them too
                for (int i = 0; i < selection.Count; i++)
                {
                    T currentParsed = selection[i];
                    // With no priority lists, currentList is allList itself. These removals then
                    // also shrink the caller's list and the allList test in later GetClump
                    // predicates.
                    currentList.Remove(currentParsed);
                }
            }
            else
            {
                break;
            }

            safeCount--;
            if (safeCount == 0)
            {
                throw new Exception("SAFE COUNT REACHED");
            }
        }

        // Example: n 4 and minTargets 4. A first clump of 3 is below 4, and a second clump of 4
        // brings the total to 7, which is trimmed to the 4 picked earliest.
        if (resultList.Count > n)
        {
            // remove too many elements if any, they will never be used anyway
            resultList.RemoveRange(n, resultList.Count - n);
        }

        return resultList;
    }

    public static List<MapTerrain> SelectNumber(List<MapTerrain> availableList, EventSelector eventSelector, int chainedRange)
    {
        if (availableList.Count == 0)
        {
            return availableList;
        }

        if (eventSelector.select_chained)
        {
            // Terrains chain with the caller's range and no priority lists, going to a cell
            // through t.cell and back through CellToTerrain.
            return SelectChained(chainedRange, availableList, null, null, null, eventSelector, t => t.cell, CellToTerrain);
        }

        return SelectNumberGeneric(availableList, eventSelector);
    }

    /// <summary>
    /// select_all takes precedence and returns the list as is. Otherwise a positive percent selects
    /// by percentage; if not, the fixed ActualSelectionN is raised to minTargets, so amount 1 with
    /// minTargets 3 asks for 3.
    /// </summary>
    public static List<T> SelectNumberGeneric<T>(List<T> list, EventSelector eventSelector,
        List<T> priority1 = null, List<T> priority2 = null, List<T> priority3 = null)
    {
        if (list.Count == 0)
        {
            return list;
        }

        bool select_all = eventSelector.select_all;
        float percent = eventSelector.ActualSelectionPercent(eventSelector.SelectionThreat, eventSelector.RelatedEventLogic.eventDefinition.AffectedByVillageSize);
        int amount = eventSelector.ActualSelectionN(eventSelector.SelectionThreat);
        int minTargets = eventSelector.ActualMinimumTargets(eventSelector.SelectionThreat);
        bool byPercentage = percent > 0;

        // this condition determines how many units we want to affect per behaviour
        if (select_all)
        {
            return list;
        }

        if (byPercentage)
        {
            return SelectNumberPercent(list, percent, minTargets, priority1, priority3);
        }

        return SelectNumberFixed(list, Mathf.Max(amount, minTargets), priority1, priority3);
    }

    /// <summary>
    /// n is clamped to list.Count first. Without priority1 it asks RouletteSelectNonRepeating for n
    /// items of list. With priority1 it draws from priority1 first, then tops up from items of list
    /// in neither priority1 nor priority3, and only then from priority3. Example: n 5 and a first
    /// draw of 2 leave diff 3 for the complement; if that yields 1, priority3 is asked for 2.
    /// </summary>
    public static List<T> SelectNumberFixed<T>(List<T> list, int n, List<T> priority1 = null, List<T> priority3 = null)
    {
        // can't select more than what's there, just return the list as it is
        if (n > list.Count)
        {
            n = list.Count;
        }

        List<T> selection;
        if (priority1.HasElements())
        {
            selection = RandomUtilities.RouletteSelectNonRepeating(n, priority1, true);

            List<T> priority3Complement;
            if (priority3.HasElements())
            {
                priority3Complement = list.Where(x => !priority1.Contains(x) && !priority3.Contains(x)).ToList();
            }
            else
            {
                priority3Complement = list.Where(x => !priority1.Contains(x)).ToList();
            }

            // Try to fill with the less important buildings
            if (selection != null && selection.Count < n)
            {
                var diff = n - selection.Count;
                selection.AddRange(RandomUtilities.RouletteSelectNonRepeating(diff, priority3Complement, true));

                // If still not enough, select from even more secondary list
                if (priority3.HasElements() && selection.Count < n)
                {
                    diff = n - selection.Count;
                    selection.AddRange(RandomUtilities.RouletteSelectNonRepeating(diff, priority3, true));
                }
            }
        }
        else
        {
            selection = RandomUtilities.RouletteSelectNonRepeating(n, list, true);
        }

        return selection;
    }

    public static List<T> SelectNumberPercent<T>(List<T> list, float percent, int minSelection = 0, List<T> priority1 = null, List<T> priority3 = null)
    {
        // Example: 7 items at percent 0.3 give ceil(2.1) = 3, and minSelection 4 would raise that
        // to 4 before SelectNumberFixed clamps it to the list size.
        return SelectNumberFixed(list, Mathf.Max(GetPercent(list.Count, percent), minSelection), priority1, priority3);
    }

    private static int GetPercent(int n, float percent)
    {
        // Rounding up means any positive percent of a non-empty list selects at least one item.
        int nSelect = Mathf.CeilToInt(n * percent);
        return nSelect;
    }

    /// <summary>
    /// Only terrains holding a BuildingDwelling contribute, and only creatures that are Pipo
    /// instances. The order follows terrains, then each dwelling's GetCreatures.
    /// </summary>
    public static List<Pipo> GetPipsLivingInTerrains(List<MapTerrain> terrains)
    {
        List<Pipo> resultList = new List<Pipo>();
        for (int i = 0; i < terrains.Count; i++)
        {
            MapTerrain terrain = terrains[i];
            if (terrain.HasBuilding())
            {
                BuildingDwelling dwelling = terrain.ActualBuilding as BuildingDwelling;
                if (dwelling != null)
                {
                    List<Creature> dwellers = dwelling.GetCreatures();
                    for (int j = 0; j < dwellers.Count; j++)
                    {
                        Pipo pip = dwellers[j] as Pipo;
                        if (pip != null)
                        {
                            resultList.Add(pip);
                        }
                    }
                }
            }
        }

        return resultList;
    }

    /// <summary>
    /// Same walk as the terrain version, starting from buildings, with non-dwellings skipped.
    /// </summary>
    public static List<Pipo> GetPipsLivingInBuildings(List<Building> buildings)
    {
        List<Pipo> resultList = new List<Pipo>();
        for (int i = 0; i < buildings.Count; i++)
        {
            BuildingDwelling dwelling = buildings[i] as BuildingDwelling;
            if (dwelling != null)
            {
                List<Creature> dwellers = dwelling.GetCreatures();
                for (int j = 0; j < dwellers.Count; j++)
                {
                    Pipo pip = dwellers[j] as Pipo;
                    if (pip != null)
                    {
                        resultList.Add(pip);
                    }
                }
            }
        }

        return resultList;
    }

    /// <summary>
    /// Keeps every dweller, whether or not it is a Pipo.
    /// </summary>
    public static List<Creature> GetCreaturesLivingInBuildings(List<Building> buildings)
    {
        List<Creature> resultList = new List<Creature>();
        for (int i = 0; i < buildings.Count; i++)
        {
            BuildingDwelling dwelling = buildings[i] as BuildingDwelling;
            if (dwelling != null)
            {
                List<Creature> dwellers = dwelling.GetCreatures();
                for (int j = 0; j < dwellers.Count; j++)
                {
                    var creature = dwellers[j];
                    resultList.Add(creature);
                }
            }
        }

        return resultList;
    }
    
    /// <summary>
    /// Unlike the dwelling lookups, this reads GetWorkers from every building, dwelling or not, and
    /// adds each worker after the Pipo cast.
    /// </summary>
    public static List<Pipo> GetPipsWorkingInBuildings(List<Building> buildings)
    {
        List<Pipo> resultList = new List<Pipo>();
        for (int i = 0; i < buildings.Count; i++)
        {
            List<Worker> workers = buildings[i].GetWorkers();
            for (int j = 0; j < workers.Count; j++)
            {
                Pipo pip = workers[j] as Pipo;
                resultList.Add(pip);
            }
        }

        return resultList;
    }

    public static List<Cell> SelectAroundBuilding(Building b, int radius, bool selfToo)
    {
        return SelectAroundCell(b.Terrain.cell, radius, selfToo);
    }

    /// <summary>
    /// Cells whose terrain has no ActualBuilding are dropped, so the result can be shorter than
    /// cells.
    /// </summary>
    public static List<Building> CellsToBuildings(List<Cell> cells)
    {
        List<Building> buildings = new List<Building>();
        for (int i = 0; i < cells.Count; i++)
        {
            Building b = CellToTerrain(cells[i]).ActualBuilding;
            if (b != null)
            {
                buildings.Add(b);
            }
        }

        return buildings;
    }

    public static object BuildingToCell(Building b)
    {
        return b.Terrain.cell;
    }

    public static List<Building> GetNeighbouringBuildings(Building building, bool selfToo = true)
    {
        // Uses radius 1 around the building's cell, and selfToo decides whether the building's own
        // cell, and so the building, is included.
        return CellsToBuildings(SelectAroundBuilding(building, 1, selfToo));
    }

    public static MapTerrain CellToTerrain(Cell cell)
    {
        return Game.I.mapController.GetTerrain(cell);
    }

    public static Cell TerrainToCell(MapTerrain t)
    {
        return t.cell;
    }

    public static List<MapTerrain> CellsToTerrains(List<Cell> cells)
    {
        return cells.ConvertAll(CellToTerrain);
    }

    /// <summary>
    /// Returns the smallest Norm1Distance from b's cell to any filtered inner terrain other than
    /// b's own. It also checks each outer terrain that matches the filters, via
    /// GetDistanceFromCell. The result is int.MaxValue when nothing matches.
    /// </summary>
    public static int GetMinimumDistanceFromTerrains(Building b, TerrainSelectionFilters closestTerrainFilters)
    {
        List<MapTerrain> terrains = Game.I.mapController.GetAllInnerTerrains();
        terrains = closestTerrainFilters.ApplyFilters(terrains);
        // Excluding b's own terrain stops a matching self from giving distance 0.
        terrains.Remove(b.Terrain);
        int minDistance = int.MaxValue;
        for (int i = 0; i < terrains.Count; i++)
        {
            var terrain = terrains[i];
            int dist = Game.I.grid.Norm1Distance(terrain.cell, b.Terrain.cell);
            minDistance = Mathf.Min(minDistance, dist);
        }

        for (int i = 0; i < Game.I.mapController.outerMapTerrains.Length; i++)
        {
            MapOuterTerrain outerTerrain = Game.I.mapController.outerMapTerrains[i];
            if (closestTerrainFilters.MatchesFilters(outerTerrain))
            {
                int dist = outerTerrain.GetDistanceFromCell(b.Terrain.cell);
                minDistance = Mathf.Min(minDistance, dist);
            }
        }

        return minDistance;
    }

    /// <summary>
    /// Same scan over the filtered buildings, with source removed. int.MaxValue means no other
    /// building passed the filters.
    /// </summary>
    public static int GetMinimumDistanceFromBuilding(Building source, BuildingSelectionFilters closestBuildingFilters)
    {
        List<Building> buildings = Game.I.buildingsHandler.AllBuildings();
        buildings = closestBuildingFilters.ApplyFilters(buildings);
        buildings.Remove(source);
        int minDistance = int.MaxValue;
        for (int i = 0; i < buildings.Count; i++)
        {
            var building = buildings[i];
            int dist = Game.I.grid.Norm1Distance(source.Terrain.cell, building.Terrain.cell);
            minDistance = Mathf.Min(minDistance, dist);
        }

        return minDistance;
    }
    #endregion
}
