/*
 * Event selector that chooses target buildings through a serialized BuildingSelectionFilters.
 * GetPossibleTargets starts from GetInitialConditionTargets, which subclasses may override and
 * which defaults to all buildings. It filters them into a reused cache list, then narrows further
 * by effects when a BuildingEventLogic sits on the same GameObject. TestAddConstraints alters the
 * world so that some building can match. FilterWithAttraction lets subclasses split candidates by
 * how they react to the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BuildingEventSelector : EventSelector<Building>
{
    public BuildingSelectionFilters buildingSelectionFilters = new BuildingSelectionFilters();
    /// <summary>
    /// ApplyFilters reuses this list, so the list GetPossibleTargets returns is overwritten by its
    /// next call.
    /// </summary>
    private List<Building> cache = new List<Building>();

    public override GameDefinitionType DefinitionType => GameDefinitionType.BuildingDefinition;

    public override string GetFiltersText(bool plural = false)
    {
        string filterWord = buildingSelectionFilters.GetPrettyName();
        // An empty filter name yields no text. Otherwise a leading space is added so the result
        // can be appended to a phrase.
        if (filterWord.IsNullOrEmpty()) return String.Empty;
        return $" {filterWord}";
    }


    /// <summary>
    /// If any building already matches, it returns at once. Otherwise it gives every building the
    /// required special state and/or 1 physical damage so those filters can match. It returns true
    /// in both cases.
    /// </summary>
    public override bool TestAddConstraints()
    {
        if (buildingSelectionFilters.GetFromAll().Count > 0)
            return true;

        var all = Game.I.buildingsHandler.AllBuildings();
        for (int i = 0; i < all.Count; i++)
        {
            Building rr = all[i];
            if (buildingSelectionFilters.onlyWithBSS != null)
            {
                rr.AddSpecialState(buildingSelectionFilters.onlyWithBSS, false);
            }
            else if (buildingSelectionFilters.onlyWithAnySS == Alignment.Bad)
            {
                rr.AddSpecialState("BSS_Burning");
            }
            else if (buildingSelectionFilters.onlyWithAnySS == Alignment.Good)
            {
                rr.AddSpecialState("BSS_Blessed");
            }

            if (buildingSelectionFilters.onlyDamaged)
            {
                rr.Damage(1, DamageType.Physical);
            }
        }

        return true;
    }

    protected virtual List<Building> GetInitialConditionTargets()
    {
        return Game.I.buildingsHandler.AllBuildings();
    }

    public override List<Building> GetPossibleTargets()
    {
        var allBuildings = GetInitialConditionTargets();
        allBuildings = buildingSelectionFilters.ApplyFilters(allBuildings, cache);

        if (GetComponent<BuildingEventLogic>() != null)
        {
            allBuildings = GetComponent<BuildingEventLogic>().FilterTargetsOnEffects(allBuildings, out string _);
        }

        return allBuildings;
    }

    /// <summary>
    /// Checks run in order: attracts, immune, repels, default. A building that both attracts and is
    /// immune is therefore prioritized and kept. Immune buildings are removed after the loop
    /// because removing inside the foreach would throw. prioritizedBuildings is appended to, not
    /// cleared. With no EventLogic, both out lists stay empty and availableBuildings is left
    /// unchanged.
    /// </summary>
    protected void FilterWithAttraction(List<Building> availableBuildings, List<Building> prioritizedBuildings, out List<Building> lastChanceBuildings, out List<Building> defaultPriorityBuildings)
    {
        lastChanceBuildings = new List<Building>();
        defaultPriorityBuildings = new List<Building>();

        EventLogic eventLogic = GetComponent<EventLogic>();
        if (eventLogic != null)
        {
            List<Building> immuneBuildings = new List<Building>();
            foreach (var building in availableBuildings)
            {
                if (building.AttractsEvent(eventLogic.eventDefinition))
                {
                    prioritizedBuildings.Add(building);
                }
                else if (building.ImmuneToEvent(eventLogic.eventDefinition))
                {
                    immuneBuildings.Add(building);
                }
                else if (building.RepelsEvent(eventLogic.eventDefinition))
                {
                    lastChanceBuildings.Add(building);
                }
                else
                {
                    defaultPriorityBuildings.Add(building);
                }
            }

            foreach (Building building in immuneBuildings)
            {
                availableBuildings.Remove(building);
            }
        }
    }
}
