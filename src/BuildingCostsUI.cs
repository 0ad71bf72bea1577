/*
 * Displays what building or running an action costs: resource pop-ups, an action/turn count and
 * the workers needed. Initialise must run first because it collects the pop-up pool that every
 * display method fills. SetDefinition stores the definition that the state methods read later.
 * SetCurrentBuildStages supplies their stage counts. Each Show...State method builds a resource
 * list and a number, then hands them to ShowFeedback, which reuses ShowCostResources and
 * SetActionNumber.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildingCostsUI : MonoBehaviour
{
    public ValuedIconUI actionUI;
    public ValuedIconUI plantDaysUI;
    public TraitGUI buildableOnTrait;
    public Transform costPopUpsDummyTr;
    public Image costBG;
    /// <summary>
    /// Fixed-size pool of pop-ups, filled in order from index 0; its length caps how many cost
    /// resources can be displayed.
    /// </summary>
    private ResourcePopUp[] costPopUps;
    public ValuedIconUI workersNeeded;
    public WorkGearUI workGearUI;
    public Transform noCostTr;

    // Externally settable:
    public bool checkResourcesAvailable;
    /// <summary>
    /// When true, pop-ups prepend a sign and become multipliers if GConfig.I.bonusesAreMultipliers
    /// is also set.
    /// </summary>
    public bool withSign;

    /// <summary>
    /// Read by the state methods, so SetDefinition must be called before any of them.
    /// </summary>
    private BuildingDefinition bDef;
    /// <summary>
    /// Together with maxStages, stays 0 until SetCurrentBuildStages is called.
    /// </summary>
    int stagesLeft;
    int maxStages;

    public void Initialise()
    {
        if (workGearUI != null)
            workGearUI.Initialise();

        // Passing true also collects inactive children, so pop-ups that start hidden still join
        // the pool.
        costPopUps = costPopUpsDummyTr.GetComponentsInChildren<ResourcePopUp>(true);
        for (int i = 0; i < costPopUps.Length; i++)
        {
            costPopUps[i].showMax = true;
        }
    }

    public void SetDefinition(BuildingDefinition bDef, bool skipBuildableTrait=false)
    {
        this.bDef = bDef;
        ShowCostResources(bDef, false);
        SetActionNumber(bDef, bDef.MaxBuildingStages, bDef.IsPlanted);
        
        var wNeeded = bDef.BuildWorkersNumber;
        // China tasks need one worker per stage, e.g. a 3-stage task shows 3 workers instead of
        // BuildWorkersNumber.
        if (bDef.IsTask() && Game.I.IsCurrent(ElderID.China))
            wNeeded = bDef.MaxBuildingStages;
        if (workGearUI != null)
            workGearUI.SetWorkersNeeded<GameElementDefinition>(wNeeded, wNeeded, bDef.BuildWorkerDef);
        
        // skipBuildableTrait lets a caller leave whatever trait is currently shown untouched.
        if (!skipBuildableTrait && ObjectUtils.NotNull(buildableOnTrait))
        {
            buildableOnTrait.SetTrait(bDef.buildableTrait.DefaultParameterized);
        }
    }
        
    void SetActionNumber(BuildingDefinition bDef, int n, bool separateForPlanting = false, WorkAction workAction = WorkAction.NONE)
    {
        if (ObjectUtils.IsNull(actionUI))
            return;

        // The turn count is adjusted only for task definitions shown with WorkAction.Task and n
        // above 1; SetDefinition passes NONE, so it never takes this path.
        if(n > 1 && bDef.IsTask()&&workAction==WorkAction.Task)
        {
            var fixed_n = Action_Task.FixTaskTurnCost(n);
            // When FixTaskTurnCost changes the count, the adjusted number is drawn in the Good
            // colour.
            actionUI.SetTextColorState(fixed_n != n ? ColorState.Good : ColorState.Default);
            n = fixed_n;
        }
        else actionUI.SetTextColorState(ColorState.Default);

        // A count of 0 or below hides the action number entirely.
        actionUI.Show(n > 0);
        actionUI.SetNumber(n);

        if (plantDaysUI != null)
        {
            // The planting-days display is always hidden here, whatever separateForPlanting says.
            plantDaysUI.Show(false);
        }        
    }

    void ShowCostResources(BuildingDefinition def, bool positiveSign)
    {
        ShowCostResources(def.buildCost, positiveSign);
    }

    void ShowCostResources(List<Resource> resources, bool positiveSign)
    {
        bool hasResources = resources.HasElements();

        // With a no-cost marker, the container stays visible and the marker appears for an empty
        // list; without one, an empty list hides the whole container.
        if (noCostTr != null)
        {
            noCostTr.SetActive(!hasResources);
            costPopUpsDummyTr.SetActive(true);
        }
        else
        {
            costPopUpsDummyTr.SetActive(hasResources);
        }

        int i = 0;
        if (hasResources)
        {
            foreach(Resource r in resources)
            {
                ResourcePopUp popUp;
                // Extra resources are dropped after the warning: with 4 pop-ups and 5 resources,
                // only the first 4 are shown.
                if(i >= costPopUps.Length)
                {
                    Cat.Debug.LogWarning($"WARNING: we have buildings that need more than {costPopUps.Length} resources as a cost but not enough UIs");
                    break;
                }
                else if(i < costPopUps.Length)
                {
                    popUp = costPopUps[i];
                    popUp.Show();
                }
                else
                {
                    popUp = costPopUps[i];
                }
                popUp.showMax = true;
                popUp.prependSign = withSign;
                popUp.multiplier = withSign && GConfig.I.bonusesAreMultipliers;
                popUp.Set(r, null, false);
                if(ObjectUtils.NotNull(popUp.signIcon))
                    popUp.signIcon.enabled = positiveSign;
                popUp.ConnectToAgepedia(r.type, InfoType.Name);

                // Affordability is checked only for costs, never for gains, and only when
                // checkResourcesAvailable is set; otherwise the pop-up shows as available.
                if (checkResourcesAvailable && !positiveSign)
                {
                    bool notAvailable = !Game.I.resourcesHandler.CanPayFor(r);
                    popUp.SetAvailabilityState(!notAvailable);
                }
                else
                {
                    popUp.SetAvailabilityState(true);
                }                
                i++;
            }
        }

        // Hides pop-ups past the last one used, so entries from an earlier, longer list do not
        // linger.
        for (int j = i; j < costPopUps.Length; j++)
        {
            costPopUps[j].Hide();
            if(ObjectUtils.NotNull(costPopUps[j].signIcon))
                costPopUps[j].signIcon.enabled = false;
        }
    }

    public void HideCostResources()
    {
        costPopUpsDummyTr.SetActive(false);
        for (int j = 0; j < costPopUps.Length; j++)
        {
            costPopUps[j].Hide();
        }
    }

    public void PulseCostResource(Resource r)
    {
        for (int j = 0; j < costPopUps.Length; j++)
        {
            var popup = costPopUps[j];
            // Only visible pop-ups of the matching resource type pulse.
            if (popup.IsShown() && popup.ResourceType == r.type)
                popup.PulseError();
        }
    }
    
    /// <summary>
    /// Only stores the counts; they appear the next time the planned, WIP or repairing state is
    /// shown.
    /// </summary>
    public void SetCurrentBuildStages(int maxStages, int stagesLeft)
    {
        this.stagesLeft = stagesLeft;
        this.maxStages = maxStages;
    }

    public void ShowFeedback(List<Resource> resources, bool positiveSign, Sprite actionIcon, int actionNumber, int nWorkers=0, bool checkResourcesAvailable=true, WorkAction actionChoiceAction=WorkAction.NONE)
    {
        // Overwrites the public field, so the setting also applies to later SetDefinition calls.
        this.checkResourcesAvailable = checkResourcesAvailable;
        ShowCostResources(resources, positiveSign);
        SetActionNumber(bDef, actionNumber, false, actionChoiceAction);

        if (workersNeeded.NotNull())
        {
            workersNeeded.SetActive(nWorkers > 0);
            // A single worker shows only the icon; the count text appears from 2 workers upward.
            workersNeeded.textUI.SetActive(nWorkers > 1);
            workersNeeded.SetNumber(nWorkers);
        }

    }

    public void ShowPlannedState()
    {
        ShowFeedback(bDef.buildCost, false, SpritesHandler.Instance.buildingActionIcon, maxStages);
    }

    public void ShowDamagedState(Building b)
    {
        ShowFeedback(null, false, SpritesHandler.Instance.hitpointsActionIcon, b.CurrentDamage);
    }

    public void ShowWIPState()
    {
        ShowFeedback(null, false, SpritesHandler.Instance.GetIcon(bDef.BuildAction), stagesLeft);
    }

    public void ShowRuinsClearingState()
    {
        // Dismantling resources are gains, so they get a positive sign and skip the affordability
        // check, over one action.
        ShowFeedback(bDef.DismantlingResources, true, SpritesHandler.Instance.dismantlingActionIcon, 1);
    }

    public void ShowRepairingState()
    {
        ShowFeedback(bDef.RepairingResources, false, SpritesHandler.Instance.repairingActionIcon, stagesLeft);
    }

    public void ShowActionState(ActionChoice actionChoice, Building b, bool showCurrent)
    {

        if (ActionChoice.VERBOSE_ASSIGN_ACTIONS)
            Debug.LogError($"Show Action {actionChoice.action} on {b.name} with GED {actionChoice.ged}");
        List<Resource> actionResources = new List<Resource>();
        bool positiveSign = false;
        int turnsPerformed = 0;
        int wNeeded = 0;
        ActionLogic aLogic = b.ActionLogicFor(actionChoice.action, actionChoice.param);
        if (aLogic != null)
        {
            ActionCost aCost = aLogic.Cost(true);
            // Uses the remaining turns of the running choice when showing current progress,
            // otherwise the full turn cost.
            turnsPerformed = showCurrent ? b.ActionChoice.remainingTurns : aCost.Turns;

            // Build actions always show the building's StagesLeftToBuild.
            if (actionChoice.action.IsBuildAction())
                turnsPerformed = b.StagesLeftToBuild;

            // For example, cost Turns 5 with 3 remaining means work has begun; resources are then
            // listed only for a preview or an action not yet started.
            bool hasPerformedSomeTurns = turnsPerformed < aCost.Turns;
            positiveSign = aLogic.IsGainAction;
            if (!showCurrent || !hasPerformedSomeTurns)
                actionResources.AddRange(aCost.Resources);
            // Once an action that needs workers only to start has begun, no workers are shown.
            if(showCurrent && aLogic.Definition.NeededWorkersOnlyToStart && hasPerformedSomeTurns)
                wNeeded = 0;
            else wNeeded = aLogic.Definition.NeededWorkers_Actual(b);
        }
        else
        {
            // Without action logic, only build-type actions are handled, using the stored
            // definition's cost while the building is planned; any other action throws.
            switch (actionChoice.action)
            {
                case WorkAction.Build:
                case WorkAction.Plant:
                case WorkAction.Rebuild:
                    if (b.IsState(BuildingState.Planned))
                        actionResources.AddRange(bDef.buildCost);
                    turnsPerformed = stagesLeft;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Affordability is checked for previews but not when showing an action already under way.
        ShowFeedback(actionResources, positiveSign, actionChoice.Icon, turnsPerformed, wNeeded, !showCurrent, actionChoice.action);
    }
}
