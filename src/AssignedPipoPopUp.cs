/*
 * Shows a row of worker icons for one building. The first current icons appear in the default
 * color, the rest up to maxTotal are grayed out, and any further icons are hidden. RefreshData
 * reads the counts and job definition from the building, AddOne and RemoveOne move current between
 * 0 and maxRequired, and each change reassigns all visible icons.
 */
using UnityEngine;

public class AssignedPipoPopUp : GameUIElement
{
    public WorkerUI[] icons = null;
    private Building building = null;
    private int maxRequired;
    private int maxTotal;
    private int current;

    public Transform GetFirstSpriteTransform()
    {
        // Assumes at least one icon.
        return icons[0].transform;
    }

    public void RefreshData(Building building)
    {
        if (building.ActionChoice.HasSpecialAction())
        {
            maxRequired = building.CurrentActionLogic.Definition.NeededWorkers_Actual(building);
            maxTotal = building.CurrentActionLogic.Definition.NeededWorkers_Actual(building);
        }
        else
        {
            maxRequired = building.definition.neededWorkersMin;
            maxTotal = building.definition.neededWorkersMax;

            // For a task while the ElderID.China elder is current, both counts become the
            // building's MaxBuildingStages clamped to 1 to 5, so a value of 8 gives 5.
            if (building.definition.IsTask() && MonoSingleton<ElderDefinitionHandler>.I.IsCurrent(ElderID.China))
            {
                maxRequired = Mathf.Clamp(building.definition.MaxBuildingStages, 1, 5);
                maxTotal = maxRequired;
            }
        }

        if (building.IsInBuildup)
        {
            // During buildup, one worker slot overrides every other rule.
            maxRequired = 1;
            maxTotal = 1;
        }

        this.building = building;

        UpdateWorkers();
        
        // Icons from maxTotal on are hidden; maxTotal must not exceed icons.Length.
        for (int i = maxTotal; i < icons.Length; ++i)
            icons[i].Hide();
    }

    public void AddOne()
    {
        // Filled icons cannot pass maxRequired, so with min 2 and max 4 at most two icons fill and
        // two stay gray. RefreshData must run first, because building is read here.
        current = Mathf.Clamp(current + 1, 0, maxRequired);
        UpdateWorkers();
    }

    public void RemoveOne()
    {
        current = Mathf.Clamp(current - 1, 0, maxRequired);
        UpdateWorkers();
    }

    private void UpdateWorkers()
    {
        if (building.ActionChoice.HasSpecialAction())
        {
            Set(building.CurrentActionLogic.Definition.PerformingJob);
        }
        else
        {
            Set(building.definition.WorkerDefinition);
        }

        if (building.IsInBuildup)
        {
            // Buildup replaces the job shown with the handyman one, overriding the Set call above.
            Set(Game.I.pipsHandler.handymanJobDefinition);
        }
    }

    void Set<T>(T def) where T : GameElementDefinition
    {
        for (int i = 0; i < current; ++i)
        {
            icons[i].Assign(def);
            icons[i].Show();
            icons[i].SetColorState(ColorState.Default);
        }
        
        for (int i = current; i < maxTotal; ++i)
        {
            icons[i].Assign(def);
            icons[i].Show();
            icons[i].SetColorState(ColorState.GrayedOut);
        }
    }

    public void Pulse(PulseType pulseType = PulseType.Neutral)
    {
        if (!IsShown())
            return;

        // Running coroutines on this popup are stopped before each icon pulses.
        StopAllCoroutines();

        foreach (var icon in icons)
        {
            icon.Pulse(pulseType);
        }
    }

    void OnDisable()
    {
        ResetPulsing();
    }

    void ResetPulsing()
    {
        // icons may still be null when the popup is disabled before being set up.
        if (icons == null)
            return;

        foreach (var icon in icons)
        {
            ResetPulseMaterial(icon.iconUI);
        }
    }
}
