/*
 * Shows the cost panel that matches a building's current state, for one building definition, and
 * shows or hides itself to match. Initialise must run first to find the child BuildingCostsUI.
 * SetDefinition must store a definition before planned or built states are shown. UpdateFeedback
 * is the main entry: it maps the feedback data's state to one of the private Show methods, then
 * may show a custom action on the building's own feedback. SetForcedData locks the panel to one
 * piece of data, so ordinary updates are ignored until UnsetForcedData, which also hides it.
 */
using System;

/// <summary>
/// This is the UI to show what costs need to be paid to build a certain building.
/// </summary>
public class BuildingPlanningInfo : InteractableUIElement
{
    BuildingDefinition buildingDefinition;
    BuildingCostsUI BuildingCostsUI;

    private bool hasForcedData = false;

    public void Initialise()
    {
        BuildingCostsUI = GetComponentInChildren<BuildingCostsUI>();
        BuildingCostsUI.Initialise();
    }

    public void SetDefinition( BuildingDefinition buildingDefinition, bool checkResourcesAvailable)
    {
        // A null definition is ignored and the previous one stays in use.
        if (ObjectUtils.IsNull(buildingDefinition)) return;
        this.buildingDefinition = buildingDefinition;
        BuildingCostsUI.checkResourcesAvailable = checkResourcesAvailable;
        BuildingCostsUI.SetDefinition(buildingDefinition, false);
    }

    public void ShowCurrentBuildStages(bool choice, int maxStages, int stagesLeft)
    {
        BuildingCostsUI.SetCurrentBuildStages(maxStages, stagesLeft);
    }

    public void SetForcedData(BuildingFeedbackData data, bool forceShowCurrent = false)
    {
        hasForcedData = true;
        UpdateFeedback(data, forced: true, forceShowCurrent: forceShowCurrent);
    }

    public void UnsetForcedData()
    {
        hasForcedData = false;
        Hide();
    }

    public void UpdateFeedback(BuildingFeedbackData data, bool forced = false, bool forceShowCurrent = false)
    {
        if (ActionChoice.VERBOSE_ASSIGN_ACTIONS)
        {
            Cat.Debug.LogError($"Updating feedback for {data.building.name}(forced? {forced} has forced? {hasForcedData})");
        }
        // While forced data is set, only calls coming from SetForcedData get through.
        if (hasForcedData && !forced)
        {
            return;
        }
        if (!data.showMore)
        {
            Hide();
            return;
        }
        switch (data.state)
        {
            case BuildingState.Planning:
                ShowPlanningState();
                break;
            case BuildingState.Planned:
                ShowPlannedState();
                break;
            case BuildingState.WIP:
                if (data.actionChoice.action == WorkAction.Repair)
                {
                    ShowRepairingState();
                }
                else
                {
                    ShowWIPState();
                }
                break;
            case BuildingState.Built:
                if (data.building.IsDamaged)
                {
                    ShowDamagedState(data.building);
                }
                else
                {
                    ShowBuiltState();
                }
                break;
            case BuildingState.Ruins:
                if (data.activated)
                {
                    ShowRuinsClearing();
                }
                else
                {
                    ShowRuinedState();
                }
                break;
            // None changes neither the visibility nor the costs panel.
            case BuildingState.None:
                break;
            default:
                throw new ArgumentOutOfRangeException("state", data.state, null);
        }

        // A special action takes over. Current workers are shown unless the call is forced without
        // forceShowCurrent; for example, forced=true with forceShowCurrent=false gives false. The
        // planned build action below is then skipped.
        if (data.actionChoice.HasSpecialAction())
        {
            bool showCurrentWorkers = !forced || forceShowCurrent;
            data.building.feedback.ShowCustomAction(data.actionChoice, showCurrentWorkers);
            return;
        }
        if (data.building.IsState(BuildingState.Planned))
        {
            // Uses the stored definition's BuildAction, not one taken from the data.
            data.building.feedback.ShowCustomAction(buildingDefinition.BuildAction, true);
        }
    }

    private void ShowPlanningState()
    {
        Hide();
    }

    private void ShowPlannedState()
    {
        Show();
        BuildingCostsUI.ShowPlannedState();
    }

    private void ShowBuiltState()
    {
        // Hides only once a definition has been stored; before that, visibility is left as it is.
        if (buildingDefinition)
        {
            Hide();
        }
    }

    private void ShowDamagedState(Building b)
    {
        Show();
        BuildingCostsUI.ShowDamagedState(b);
    }

    private void ShowWIPState()
    {
        Show();
        BuildingCostsUI.ShowWIPState();
    }

    private void ShowRepairingState()
    {
        Show();
        BuildingCostsUI.ShowRepairingState();
    }

    /// <summary>
    /// Public counterpart of the private state methods, used to show one given action's costs for a
    /// building.
    /// </summary>
    public void ShowActionState(ActionChoice actionChoice, Building b, bool showCurrent)
    {
        Show();
        BuildingCostsUI.ShowActionState(actionChoice, b, showCurrent);
    }

    private void ShowRuinedState()
    {
        Hide();
    }

    private void ShowRuinsClearing()
    {
        Show();
        BuildingCostsUI.ShowRuinsClearingState();
    }
}
