/*
 * Drives the on-screen feedback for one building: input and output resource pop-ups, the
 * production-stage arrow, the assigned-worker pop-up, warning icons, the damage read-out, the
 * work-in-progress structure and the planning info panel. Initialise must run once to find the
 * fixed children and subscribe to night start, and then SetBuilding binds a building. After that,
 * UpdateActivationFeedback is the main refresh: it picks a pass-turn, hovered ("More") or
 * unhovered ("Less") path, and a per-state method stages booleans in toBeShownDict through the
 * CheckShow helpers. ApplyShownChoices then pushes those flags to the actual pop-ups. The state
 * Enter/Exit hooks and coroutines animate the planned and WIP stages. The production methods keep
 * a snapshot of output maxima so they can show how much each output changed.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Per-building feedback overlay. It holds a reference to its building and is reused by rebinding
/// through SetBuilding and RemoveBuilding.
/// </summary>
public class BuildingFeedback : GameUIElement
{
    public BuildingSpriteFeedback buildingSpriteFeedback;
    public BuildingWipStructure wipStructure;
    /// <summary>
    /// Null until SetBuilding runs; nearly every method dereferences it, so they must not be called
    /// before a building is bound.
    /// </summary>
    Building building;

    /// <summary>
    /// Filled from the ResourcePopUpInOut children of the pivot containers; slot i shows the
    /// building's output or input at index i, so the building must never have more entries than
    /// there are pop-ups.
    /// </summary>
    protected ResourcePopUpInOut[] outResourcePopUps;
    protected ResourcePopUpInOut[] inResourcePopUps;
    /// <summary>
    /// Fixed slot count for the output difference arrows; InitOutResPopups fills slot i from out
    /// pop-up i, so at least this many out pop-ups must exist.
    /// </summary>
    static int MAX_OUT_POPUPS = 2;
    protected OutputArrowPopUp[] outputArrowPopUps = new OutputArrowPopUp[MAX_OUT_POPUPS];

    public AssignedPipoPopUp assignedPipoPopUp;
    public WarningPopUp warningPopUp;
    public WarningPopUp_Simpler tempWarningPopUp;
    public Transform plainningInfoTr;
    public WarningPopUpContextualButton warningContextualButton;
    public ValuedIconUI damagePopUp;
    protected DynamicProductionArrowPopUp dynamicProductionArrowPopUp;
    public Transform dynamicProductionArrowTr;
    ContainerPopUp outResourcesContainerPopUp;
    ContainerPopUp inResourcesContainerPopUp;

    public BuildingPlanningInfo planningInfo;

    FollowTransformUI followTrUI;

    /// <summary>
    /// Set by SetBuilding and cleared by RemoveBuilding; while false, UpdateActivationFeedback
    /// returns at once and leaves every pop-up as it was.
    /// </summary>
    bool assigned = false;

    public Transform outResourcesPivotTr;
    public Transform inResourcesPivotTr;
    
    /// <summary>
    /// Staging area for visibility. ResetInitialDict adds all six keys as false, the CheckShow
    /// helpers and SetWarningPopUpIcon set them, and ApplyShownChoices reads them by indexer, so
    /// each key read there must already have been added by ResetInitialDict.
    /// </summary>
    private Dictionary<Component, bool> toBeShownDict = new Dictionary<Component, bool>();

    /// <summary>
    /// True only between a temporary ShowOutResourcePopUps call and the next hide or non-temporary
    /// show.
    /// </summary>
    bool isShowingTemporaryChanges = false;
    /// <summary>
    /// Marks a delayed HideOutResourcePopUps that is still scheduled, so a later show or hide can
    /// cancel it instead of being hidden by it.
    /// </summary>
    bool pendingInvokeHideOutResourcePopups = false;
    /// <summary>
    /// Refilled from the building on every UpdateActivationFeedback and handed to the planning info
    /// panel.
    /// </summary>
    BuildingFeedbackData currentData;

    /// <summary>
    /// Duration in seconds of the drop animation in EnterPlannedCO; the curve is sampled over t
    /// from 0 to 1 and gives the vertical offset added to the start position.
    /// </summary>
    public float enterPlannedPeriod = 1f;
    public AnimationCurve enterPlannedCurve;
    /// <summary>
    /// Global switches read by EnterPlannedCO and EnterWipCO: whether the planned state plays the
    /// drop animation, and whether the scaffold structure is set up at planning time instead of at
    /// WIP time.
    /// </summary>
    public static bool PLANNED_WITH_ANIMATION = true;
    public static bool PLANNED_WITH_WIP_STRUCTURE = false;
    public const bool NEW_ACTION_ANIMATIONS = false;

    /// <summary>
    /// Must run before SetBuilding, because SetBuilding uses followTrUI and the dynamic arrow
    /// pop-up found here. The night subscription added here is removed by DisablePresence.
    /// </summary>
    public void Initialise()
    {
        followTrUI = gameObject.GetOrAddComponent<FollowTransformUI>();
        // Lets the overlay leave the screen together with the building instead of being clamped to
        // the screen edges.
        followTrUI.keepInsideScreen = false;

        CreateDynamicProductionPopUp();
        CreateActiveSymbolPopUp();

        // The planning panel is looked up under the inspector-assigned transform, including
        // inactive children, and is initialised once here.
        planningInfo = plainningInfoTr.GetComponentInChildren<BuildingPlanningInfo>(true);
        planningInfo.Initialise();

        Game.I.onStartNight += StartNight;
    }

    /// <summary>
    /// Shows a given exchange on the pop-ups regardless of the building's own current exchange, for
    /// example to preview another recipe. Inputs show the current count only when the definition
    /// has HasCreaturesInsideAsX, and outputs show it only for creature resources. The exchange
    /// must not have more inputs or outputs than there are pop-ups.
    /// </summary>
    public void ForceExchange(ResourceExchange exchange, ProductionType prodType)
    {
        // Re-fetches the pop-up arrays and hides the first input pop-ups and all output arrows
        // before the exchange entries are filled in.
        InitInResPopups();
        InitOutResPopups();

        for (int i = 0; i < exchange.inputResources.Length; ++i)
        {
            var pop = inResourcePopUps[i];
            pop.Set(exchange.inputResources[i]);
            inResourcePopUps[i].SetProductionType(prodType);
            pop.showMax = true;
            pop.showCurrent = building.definition.HasCreaturesInsideAsX;
            pop.Show();
        }

        for (int i = 0; i < exchange.outputResources.Length; ++i)
        {
            var pop = outResourcePopUps[i];
            pop.Set(exchange.outputResources[i]);
            outResourcePopUps[i].SetProductionType(prodType);
            pop.showMax = true;
            pop.showCurrent = pop.ResourceType.IsCreature;
            pop.Show();
        }
    }

    /// <summary>
    /// Only clears the flag; the building reference stays, but UpdateActivationFeedback ignores it
    /// until SetBuilding runs again.
    /// </summary>
    public void RemoveBuilding()
    {
        assigned = false;
    }
    /// <summary>
    /// Binds this overlay to a building. The refresh calls must come before ResetInitialDict,
    /// because they locate the container pop-ups, the worker pop-up and the warning pop-up that
    /// become the dictionary keys. A null key would make the dictionary throw.
    /// </summary>
    public void SetBuilding(Building building)
    {
        this.assigned = true;
        this.building = building;
        var outGo = gameObject;

        RefreshInResourcePopUps();
        RefreshOutResourcePopUps();
        RefreshDynamicProductionPopUp();
        RefreshAssignedPiposPopUp();
        RefreshWarningPopUp();

        followTrUI.SetFollowing(building.transform);
        planningInfo.SetDefinition(building.definition, true);

        // The sprite and WIP components live on the building object, so they replace whatever was
        // assigned in the inspector each time a building is bound.
        buildingSpriteFeedback = building.GetComponent<BuildingSpriteFeedback>();
        buildingSpriteFeedback.Initialise(building);

        wipStructure = building.gameObject.GetComponentInChildren<BuildingWipStructure>(true);
        // The WIP structure is prepared with the definition's stage count, so the stages passed
        // later to ForceStage must lie within that count.
        wipStructure.InitStages(building.definition.MaxBuildingStages);

        ResetInitialDict();
    }
    /// <summary>
    /// Resets every staged visibility flag to hidden. Nothing on screen changes until
    /// ApplyShownChoices runs. The arrow entry is keyed by its Transform and the others by their
    /// components.
    /// </summary>
    void ResetInitialDict()
    {
        toBeShownDict[inResourcesContainerPopUp] = false;
        toBeShownDict[outResourcesContainerPopUp] = false;
        toBeShownDict[dynamicProductionArrowTr] = false;
        toBeShownDict[assignedPipoPopUp] = false;
        toBeShownDict[warningPopUp] = false;
        toBeShownDict[damagePopUp] = false;
    }

    /// <summary>
    /// Counterpart to Initialise: drops the night handler so a disabled overlay no longer reacts to
    /// StartNight.
    /// </summary>
    public void DisablePresence()
    {
        Game.I.onStartNight -= StartNight;
        buildingSpriteFeedback.DisablePresence();
    }

    /// <summary>
    /// Fetches and hides the output pop-ups only the first time. The arrow slots are also filled
    /// lazily, but all arrows are hidden on every call, so any difference shown before is cleared.
    /// </summary>
    private void InitOutResPopups()
    {
        if (outResourcePopUps == null)
        {
            outResourcesContainerPopUp = outResourcesPivotTr.GetComponent<ContainerPopUp>();
            outResourcePopUps = outResourcesContainerPopUp.GetComponentsInChildren<ResourcePopUpInOut>(true);
            for (int i = 0; i < outResourcePopUps.Length; ++i)
            {
                var pop = outResourcePopUps[i];
                pop.Hide();
            }

        }

        for (int i = 0; i < outputArrowPopUps.Length; ++i)
        {
            if (outputArrowPopUps[i] == null)
            {
                outputArrowPopUps[i] = outResourcePopUps[i].GetComponentInChildren<OutputArrowPopUp>(true);
            }
            outputArrowPopUps[i].Hide();
        }
    }

    /// <summary>
    /// Shows one pop-up per current output and hides the rest. For example, 1 output with 3 pop-ups
    /// shows index 0 and hides indexes 1 and 2. When the building has no output array, the pop-ups
    /// are left as InitOutResPopups left them.
    /// </summary>
    public void RefreshOutResourcePopUps()
    {
        InitOutResPopups();

        var outputArray = building.outputResources;
        if (outputArray == null) return;
        var outputAmount = outputArray.Length;

        for (int i = 0; i < outputAmount; ++i)
        {
            var pop = outResourcePopUps[i];
            pop.showMax = true;
            // The current count is displayed only for creature-producing buildings; other
            // productions show just the maximum.
            pop.showCurrent = building.IsOfProductionType(ProductionType.Creatures);
            pop.SetUnclickable();
            // Resets any pop-on state before showing, so the pop-up starts from its off pose.
            pop.PopOff();
            pop.Show();
        }

        for (int i = outputAmount; i < outResourcePopUps.Length; ++i)
        {
            var pop = outResourcePopUps[i];
            pop.Hide();
        }
    }

    /// <summary>
    /// Unlike the output version, this re-fetches the container and array on every call, and it
    /// hides only the first two pop-ups, so the container must hold at least two.
    /// </summary>
    private void InitInResPopups()
    {
        inResourcesContainerPopUp = inResourcesPivotTr.GetComponent<ContainerPopUp>();
        var maxInputAmout = 2;
        inResourcePopUps = inResourcesContainerPopUp.GetComponentsInChildren<ResourcePopUpInOut>(true);
        for (int i = 0; i < maxInputAmout; ++i)
        {
            var pop = inResourcePopUps[i];
            pop.Hide();
        }
    }

    /// <summary>
    /// Configures one input pop-up per current input, then HideInResourcePopUps hides all of them.
    /// Actual visibility is left to ApplyShownChoices through the staged flags.
    /// </summary>
    public void RefreshInResourcePopUps()
    {
        InitInResPopups();

        var inputArray = building.GetCurrentInputResources();
        if (inputArray == null) return;

        var inputAmount = inputArray.Count;
        for (int i = 0; i < inputAmount; ++i)
        {
            var pop = inResourcePopUps[i];
            pop.showMax = true;
            pop.SetUnclickable();
            pop.Show();
        }

        HideInResourcePopUps();
    }


    /// <summary>
    /// Finds the worker pop-up under this object, including inactive ones, loads the building's
    /// worker data and starts it hidden.
    /// </summary>
    void RefreshAssignedPiposPopUp()
    {
        assignedPipoPopUp = gameObject.GetComponentInChildren<AssignedPipoPopUp>(true);
        assignedPipoPopUp.RefreshData(building);
        assignedPipoPopUp.Hide();
    }
    void CreateActiveSymbolPopUp()
    {
    }
    /// <summary>
    /// Transform.Find looks up a child by name or path under this transform, so the prefab must
    /// keep a child named WarningPopUp here. The contextual button is bound to the building so its
    /// action targets it.
    /// </summary>
    void RefreshWarningPopUp()
    {
        var outGo = transform.Find("WarningPopUp");

        warningPopUp = outGo.GetComponent<WarningPopUp>();
        warningPopUp.Hide();
        warningContextualButton = warningPopUp.gameObject.GetComponentInChildren<WarningPopUpContextualButton>(true);
        warningContextualButton.building = building;
    }
    /// <summary>
    /// Found by the fixed child path ProductionArea/DynamicProductionArrowPopUp; the prefab must
    /// keep that hierarchy.
    /// </summary>
    void CreateDynamicProductionPopUp()
    {
        var outGo = transform.Find("ProductionArea").Find("DynamicProductionArrowPopUp").gameObject;
        dynamicProductionArrowPopUp = outGo.GetComponent<DynamicProductionArrowPopUp>();
    }
    /// <summary>
    /// The arrow is active only when the definition has at least one exchange and exchange 0 has
    /// outputs; it also reads building.outputResources[0], which must then be non-empty. Creature
    /// production uses the global foodTurns as its stage count, and other productions use the stage
    /// count of the current exchange.
    /// </summary>
    public void RefreshDynamicProductionPopUp()
    {
        if (building.definition.NAvailableResourceExchanges > 0 && building.definition.OutputResources(0).Length != 0)
        {
            dynamicProductionArrowPopUp.SetActive(true);
            var firstOutResource = building.outputResources[0];
            var prodType = firstOutResource.type.productionType;
            if (building.IsOfProductionType(ProductionType.Creatures))
            {
                dynamicProductionArrowPopUp.RefreshArrow(building.CurrentProductionStage, building.FutureProductionStage,
                GConfig.I.foodTurns, type: prodType);
            }
            else
            {
                dynamicProductionArrowPopUp.RefreshArrow(building.CurrentProductionStage, building.FutureProductionStage,
                building.definition.MaxProductionStages(building.currentExchangeId), type: prodType);
            }
        }
        else
        {
            dynamicProductionArrowPopUp.SetActive(false);
        }
    }

    /// <summary>
    /// Shows every output pop-up with fresh values. A temporary show pulses them yellow and
    /// schedules a hide 2 seconds later. Any earlier pending hide is cancelled first, so an old
    /// timer does not hide the newly shown pop-ups.
    /// </summary>
    void ShowOutResourcePopUps(bool temporary)
    {
        if (!building.HasOutputResources()) return;
        if (pendingInvokeHideOutResourcePopups)
        {
            pendingInvokeHideOutResourcePopups = false;
            this.CancelInvokeM(HideOutResourcePopUps);
        }

        UpdateOutResourcePopUps();
        for (int i = 0; i < building.outputResources.Length; ++i)
        {
            var pop = outResourcePopUps[i];
            pop.Show();
            if (temporary)
            {
                pop.Pulse(PulseColor.YELLOW);
            }
        }

        if (temporary)
        {
            pendingInvokeHideOutResourcePopups = true;
            this.InvokeM(HideOutResourcePopUps, 2f);
        }
        isShowingTemporaryChanges = temporary;
    }
    public void HideOutResourcePopUps()
    {
        // Dwellings stay visible while the always-show option applies, and a pending delayed hide
        // is left scheduled in that case.
        if (showAlways && building.definition.IsDwelling()) return;

        if (pendingInvokeHideOutResourcePopups)
        {
            this.CancelInvokeM(HideOutResourcePopUps);
            pendingInvokeHideOutResourcePopups = false;
        }
        // Pulsing is reset before hiding, so a later show starts without the yellow pulse left
        // over from a temporary show.
        for (int i = 0; i < outResourcePopUps.Length; ++i)
        {
            var pop = outResourcePopUps[i];
            pop.ResetPulsing();
            pop.Hide();
        }
        isShowingTemporaryChanges = false;
    }

    /// <summary>
    /// Writes the building's current outputs, with the definition's icon override, into the first
    /// NCurrentOutputs pop-ups and refits their layout. When the config forces a minimum font size,
    /// the text font is refreshed after the fit.
    /// </summary>
    void UpdateOutResourcePopUps()
    {
        for (int i = 0; i < building.NCurrentOutputs; ++i)
        {
            outResourcePopUps[i].Set(building.outputResources[i], building.definition.OutputIconOverride, true);
            outResourcePopUps[i].SetProductionType(building.definition.productionType);
            outResourcePopUps[i].TriggerFitter();
            if (OConfig.Instance.ForceMinFontSize)
            {
                outResourcePopUps[i].textUI.RefreshFont();
            }
        }
    }
    /// <summary>
    /// Colours only the pop-ups that carry a current output; the extra hidden ones keep their old
    /// state.
    /// </summary>
    public void SetOutResourcePopUpsColorState(ColorState cState)
    {
        for (int i = 0; i < building.NCurrentOutputs; ++i)
        {
            outResourcePopUps[i].SetColorState(cState);
        }
    }

    /// <summary>
    /// Convenience overload that uses the building's raw input array and the definition's
    /// production type.
    /// </summary>
    public void ShowInResourcePopUps(Building building)
    {
        ShowInResourcePopUps(building.inputResources, building.definition.productionType);
    }
    public void ShowInResourcePopUps(Resource[] inputs, ProductionType prodType)
    {
        // With no inputs, only pop-up 0 is hidden and the other pop-ups keep their current state.
        if (inputs.HasElements())
        {
            for (int i = 0; i < inputs.Length; ++i)
            {
                var pop = inResourcePopUps[i];
                pop.showMax = true;
                pop.Set(inputs[i], null, true);
                inResourcePopUps[i].SetProductionType(prodType);
                pop.Show();
                pop.ShowText();
                pop.TriggerFitter();
                if (OConfig.Instance.ForceMinFontSize)
                {
                    pop.textUI.RefreshFont();
                }
            }
        }
        else
        {
            inResourcePopUps[0].Hide();
        }
    }
    /// <summary>
    /// Hides every input pop-up, not only the ones used by the current inputs.
    /// </summary>
    public void HideInResourcePopUps()
    {
        for (int i = 0; i < inResourcePopUps.Length; ++i)
        {
            var pop = inResourcePopUps[i];
            pop.Hide();
        }
    }
    /// <summary>
    /// Like the output version, this affects only the first NCurrentInputs pop-ups.
    /// </summary>
    public void SetInResourcePopUpsColorState(ColorState cState)
    {
        for (int i = 0; i < building.NCurrentInputs; ++i)
        {
            inResourcePopUps[i].SetColorState(cState);
        }
    }
    /// <summary>
    /// The contextual button is made non-interactable during any pass-turn time, so the player
    /// cannot trigger it while a turn resolves.
    /// </summary>
    void ShowWarningPopUp(bool choice)
    {
        warningPopUp.Show(choice);
        if (choice)
        {
            warningContextualButton.SetInteractable(!isPassTurn);
        }
    }
    /// <summary>
    /// Stages the warning as visible and replaces its icon and colour. When several reminders match
    /// in one pass, the last call wins.
    /// </summary>
    void SetWarningPopUpIcon(WarningChoice warningChoice, Color color, GameElementFeedback gef = null)
    {
        toBeShownDict[warningPopUp] = true;
        warningPopUp.SetWarningChoice(warningChoice, gef, color);
        warningContextualButton.SetWarningChoice(warningChoice);
    }

    /// <summary>
    /// Remaining stages = max minus stage; for example, max 3 and stage 1 leaves 2 for the planning
    /// panel. The scaffold is shown only while the building is in buildup.
    /// </summary>
    public void SetBuildingStage(int stage)
    {
        int buildingStagesRemaining = building.MaxBuildingStage - stage;
        planningInfo.ShowCurrentBuildStages(true, building.MaxBuildingStage, buildingStagesRemaining);

        if (building.IsInBuildup)
        {
            wipStructure.Show();
            wipStructure.ForceStage(stage, building.MaxBuildingStage);
        }
        else
        {
            wipStructure.Hide();
        }
    }

    /// <summary>
    /// After loading a save, rebuilds the scaffold for buildings that are still WIP or Planned,
    /// because no state-enter animation has run for them.
    /// </summary>
    public void RefreshPostLoad()
    {
        if (building.IsState(BuildingState.WIP) || building.IsState(BuildingState.Planned))
        {
            wipStructure.SetAsWipPostLoad(building);
            SetBuildingStage(building.CurrentBuildingStage);
        }
    }

    /// <summary>
    /// Plays the scaffold animation to the target stage, then forces that exact stage so the final
    /// pose matches even if the animation stops short.
    /// </summary>
    public IEnumerator AnimateToTargetBuildingStageCO(float period, int toStage)
    {
        yield return wipStructure.AnimateWippingCO(building, period, toStage, building.MaxBuildingStage);
        wipStructure.ForceStage(toStage, building.MaxBuildingStage);
    }

    public void SetStructure_CuresSpecialState()
    {
        wipStructure.SetStage_CuresSpecialState();
    }
    public void ClearStructure()
    {
        wipStructure.Hide();
    }

    void SetActiveSymbol(bool active)
    {
    }

    /// <summary>
    /// True when either always-show config option is on, the building is not hovered, the arrow is
    /// not animating a stage, and no pass-turn events are being shown; in that mode input, arrow
    /// and (except for dwellings) output flags are suppressed.
    /// </summary>
    bool showActionOnly => (OConfig.Instance.showSpecialActionsAlways || OConfig.Instance.showActionSlotsAlways)
        && !isFocused && !dynamicProductionArrowPopUp.IsAnimatingStage && !Game.I.passTurnController.IsShowingEvents();
    /// <summary>
    /// Requires the action-slots option, a reachable building and no events being shown; when true,
    /// the Less and PassTurn paths reuse the hovered path.
    /// </summary>
    bool showAlways => OConfig.Instance.showActionSlotsAlways && building.IsReachable && !Game.I.passTurnController.IsShowingEvents();
    bool isFocused => building.IsBeingHovered();
    bool isPassTurn => Game.I.IsAnyPassTurnTime();
    /// <summary>
    /// Covers both the night phase and event display; the warning and pass-turn production paths
    /// treat both the same way.
    /// </summary>
    bool isNight => Game.I.IsPassNightTime() || Game.I.IsShowingEvents();

    /// <summary>
    /// Main refresh. It first recolours the sprite, then takes one of three early exits: pass-turn
    /// feedback, hiding while another building is being placed, or hiding while the building plays
    /// an action animation. Otherwise the hovered or unhovered path stages and applies the flags, a
    /// special action overrides the production display, and the planning panel, warning bob and
    /// arrow are refreshed before a final apply.
    /// </summary>
    public void UpdateActivationFeedback()
    {
        if (!assigned) return;

        this.SetActive(true);
        // In desaturated mode the building is greyed regardless of state, unless it opts out with
        // skipDesaturation.
        if (MaterialHelper.DESATURATED_MODE_ON && !building.skipDesaturation)
        {
            buildingSpriteFeedback.SetDesaturated();
        }
        else
        {
            buildingSpriteFeedback.UpdateBuildingColor(building.state, isFocused, building.definition.IsTask(), building.definition.IsPlanted,
            building.activated, building.HasSpecialState(Game.I.specialStatesHandler.UnreachableBSS));
        }

        // The pass-turn path returns before the planning panel and arrow refresh further down.
        if (isPassTurn)
        {
            UpdateFeedback_PassTurn();
            return;
        }
        else if (!showAlways && Game.I.BuildingPlacementHandler.IsChoosingPosition() && building != Game.I.BuildingPlacementHandler.CurrentBuilding)
        {
            HideAllPopUps();
            return;
        }
        else if (building.isAnimatingAction)
        {
            HideAllPopUps();
            return;
        }

        if (isFocused)
        {
            UpdateFeedback_More();
        }
        else
        {
            UpdateFeedback_Less();
        }

        // A chosen special action hides the production pop-ups and applies that at once; in
        // action-only mode the action is previewed in place of production.
        if (building.ActionChoice.HasSpecialAction())
        {
            ShowProduction(false);
            if (showActionOnly)
            {
                ShowForcedAction(building.ActionChoice.action, building.ActionChoice.param, false, false, true, true);
            }
        }

        currentData.Set(building, isFocused);
        planningInfo.UpdateFeedback(currentData);

        RefreshWarningPopUpAnim();
        RefreshDynamicProductionPopUp();
        ApplyShownChoices();
    }


    void RefreshWarningPopUpAnim()
    {
        // The warning icon bobs only when nothing else draws attention: the building is not
        // hovered, the planning panel is hidden and the action menu is closed.
        warningPopUp.upDownAnimEnabled = !isFocused && !planningInfo.IsShown() && !Game.I.buildingActionMenu.IsOpen;
    }

    /// <summary>
    /// Phase hooks. Each rebuilds the pass-turn view, and day start also refreshes the production
    /// arrow without animation. StartNight is the handler subscribed in Initialise.
    /// </summary>
    public void StartPhaseDayTime()
    {
        UpdateFeedback_PassTurn();
        RefreshProduction();
    }
    public void StartShowingEvents()
    {
        UpdateFeedback_PassTurn();
    }
    public void StartNight()
    {
        UpdateFeedback_PassTurn();
    }

    public void RefreshProduction()
    {
        RefreshAnimationProduction(false);
    }
    /// <summary>
    /// Stages workers, output, input (as given) and arrow together. With autoApply false the caller
    /// can stage more flags and apply once, as SetForcedData does.
    /// </summary>
    public void ShowProduction(bool choice, bool autoApply = true)
    {
        CheckShowWorkers(choice);
        CheckShowOutput(choice);
        CheckShowInput(choice, true);
        CheckShowArrow(choice);
        if (autoApply)
        {
            ApplyShownChoices();
        }
    }

    /// <summary>
    /// Creature production is skipped; for other types this shows production and plays the stage
    /// animation with its timed pop-ups.
    /// </summary>
    public void AnimateProductionStage()
    {
        if (building.IsOfProductionType(ProductionType.Creatures)) return;
        ShowProduction(true);
        RefreshAnimationProduction(true);
    }
    /// <summary>
    /// Updates the arrow for the building's production stage and, when animated during pass-turn,
    /// schedules input and output pop effects. It returns early when the GUI is force-hidden, the
    /// building is not built, or the exchange has zero stages. Every call that passes those checks
    /// ends in UpdateActivationFeedback.
    /// </summary>
    void RefreshAnimationProduction(bool animated)
    {
        if (hideAllGui) return;
        if (!building.IsBuilt) return;

        var productionType = building.definition.productionType;
        var currentStage = building.CurrentProductionStage;
        var maxStage = building.definition.MaxProductionStages(building.currentExchangeId);
        // Computed from the real stage, before the config overrides below may replace
        // currentStage.
        var reachedMaxStage = building.CurrentProductionStage == maxStage;

        if (maxStage == 0) return;

        var productionBlocked = building.blockedProduction;
        if (productionType == ProductionType.Creatures)
        {
            // Creature production reads the blocked flag from the dwelling subtype instead of the
            // generic one.
            productionBlocked = (building as BuildingDwelling)._dwellingBlocked;
        }
        var starvingFood = false;
        var starvingWork = false;
        var activated = building.Activated;

        if (GConfig.I.newFoodMechanics && productionType == ProductionType.Creatures)
        {
            // Under these mechanics the stage becomes all-or-nothing: max when activated, 0
            // otherwise. For example, max 4 and activated shows 4.
            currentStage = activated ? maxStage : 0;
        }

        if (GConfig.I.easierScalesMechanics && !GConfig.I.scalesLikeProducts && productionType == ProductionType.Scales)
        {
            currentStage = activated ? maxStage : 0;
        }

        var dynamic = building.IsProductionDynamic();
        // The two starving flags are always passed as false from here.
        dynamicProductionArrowPopUp.RefreshAnimation(currentStage, maxStage, dynamic, activated, productionBlocked, starvingFood, starvingWork, productionType);

        if (GConfig.I.easierScalesMechanics && !GConfig.I.scalesLikeProducts && productionType == ProductionType.Scales)
        {
            // With the simplified scales rules, outputs are popped on every time the arrow
            // refreshes, not only at max stage.
            OutResourcePopUps_PopOn();
        }

        if (animated && Game.I.IsAnyPassTurnTime() && building.IsBuilt)
        {
            System.Action inPopCO = null;
            System.Action outPopCO = null;

            // Five cases: reaching max while activated, first stage while activated, later stage
            // while activated, and stage 0 or above while deactivated. The first matching branch
            // picks at most one input and one output effect. Example: Products with max 3,
            // activated, stage 1 gives a short input pop; stage 3 gives a short output pop.
            var maxInputToStored = reachedMaxStage && activated;

            var popInAndOutestablish = (!maxInputToStored && currentStage == 1) && activated;
            var popInEstablishAndOutestablish = (!maxInputToStored && currentStage > 1) && activated;
            var popOutDismantle = (currentStage == 0 && !activated);

            // Deactivation pops the outputs off only for scales under the original scales rules;
            // other types get no effect.
            if (popOutDismantle || ((currentStage > 0 && !activated)))
            {
                if (productionType == ProductionType.Scales)
                {
                    if (!GConfig.I.easierScalesMechanics && !GConfig.I.scalesLikeProducts)
                    {
                        outPopCO = () => { OutResourcePopUps_PopOff(true); };
                    }
                }
            }
            else if (popInAndOutestablish)
            {
                // Only these types flash their inputs on the first stage; Creatures and Scales get
                // nothing here.
                switch (productionType)
                {
                    case ProductionType.Products:
                    case ProductionType.Machines:
                    case ProductionType.ElderTraits:
                    case ProductionType.Task:
                        inPopCO = InResourcePopUps_PopKeepOnABit;
                        break;
                }
            }
            else if (popInEstablishAndOutestablish)
            {
                if (productionType != ProductionType.Creatures)
                {
                    if (productionType == ProductionType.Scales)
                    {
                        if (!GConfig.I.easierScalesMechanics && !GConfig.I.scalesLikeProducts)
                        {
                            outPopCO = () => { OutResourcePopUps_PopOff(true); };
                        }
                    }
                }
            }
            else if (maxInputToStored)
            {
                // Scales under the original rules pop on and stay; scales treated like products
                // get the same brief pop as the listed types.
                switch (productionType)
                {
                    case ProductionType.Scales:
                        if (!GConfig.I.easierScalesMechanics && !GConfig.I.scalesLikeProducts)
                        {
                            outPopCO = () => { OutResourcePopUps_PopOn(true); };
                        }
                        if (GConfig.I.scalesLikeProducts)
                        {
                            outPopCO = OutResourcePopUps_PopKeepOnABit;
                        }
                        break;
                    case ProductionType.Products:
                    case ProductionType.Machines:
                    case ProductionType.ElderTraits:
                    case ProductionType.Task:
                        outPopCO = OutResourcePopUps_PopKeepOnABit;
                        break;
                }
            }

            if (verbose && inPopCO != null)
            {
                Debug.Log("Action in: " + inPopCO.Method.Name);
            }
            if (verbose && outPopCO != null)
            {
                Debug.Log("Action out: " + outPopCO.Method.Name);
            }


            // Inputs fire immediately and outputs after the configured pop-out period, so outputs
            // appear after the inputs have been consumed.
            if (inPopCO != null)
                StartCoroutine(InvokeActionCO(inPopCO, 0f));

            if (outPopCO != null)
                StartCoroutine(InvokeActionCO(outPopCO, FlowConfig.I.productionStagePopOutPeriod));
        }


        UpdateActivationFeedback();
    }

    /// <summary>
    /// These helpers touch only the first NCurrentInputs or NCurrentOutputs pop-ups; affectBackUI
    /// is passed straight through to each pop-up.
    /// </summary>
    void InResourcePopUps_PopOn()
    {
        for (int i = 0; i < building.NCurrentInputs; ++i)
        {
            inResourcePopUps[i].PopOn();
        }
    }
    void InResourcePopUps_PopOff()
    {
        for (int i = 0; i < building.NCurrentInputs; ++i)
        {
            inResourcePopUps[i].PopOff();
        }
    }
    public void InResourcePopUps_PopKeepOnABit()
    {
        for (int i = 0; i < building.NCurrentInputs; ++i)
        {
            inResourcePopUps[i].PopOnABit();
        }
    }

    void OutResourcePopUps_PopOn(bool affectBackUI = false)
    {
        for (int i = 0; i < building.NCurrentOutputs; ++i)
        {
            outResourcePopUps[i].PopOn(affectBackUI);
        }
    }
    void OutResourcePopUps_PopOff(bool affectBackUI = false)
    {
        for (int i = 0; i < building.NCurrentOutputs; ++i)
        {
            outResourcePopUps[i].PopOff(affectBackUI);
        }
    }
    public void OutResourcePopUps_PopKeepOnABit()
    {
        for (int i = 0; i < building.NCurrentOutputs; ++i)
        {
            outResourcePopUps[i].PopOnABit();
        }
    }




    /// <summary>
    /// Skipped while a save is loading; the refresh for loaded buildings happens later, through
    /// RefreshPostLoad and other updates.
    /// </summary>
    public void EnterStatePlanning()
    {
        if (!Game.I.SaveGameData.CurrentlyLoading)
            UpdateActivationFeedback();
    }

    public void ExitStatePlanning()
    {
    }


    public void EnterStatePlanned()
    {
        UpdateActivationFeedback();
    }

    public void ExitStatePlanned()
    {
    }

    /// <summary>
    /// Coroutine for entering the planned state. Tasks play their own structure animation and stop.
    /// In multi-placement with separate planning, only the optional scaffold setup plays. Otherwise
    /// the scaffold is emptied, the building drops along the curve, a side-puff effect spawns at
    /// the building, and the scaffold may be set up.
    /// </summary>
    public IEnumerator EnterPlannedCO(bool multiMode, BuildingDefinition bDef)
    {
        if (bDef.IsTask())
        {
            yield return wipStructure.AnimateEnterCustomCO(wipStructure.structureTask);
            yield break;
        }

        if (Building.PLAN_SEPARATE_FROM_WORKER && multiMode)
        {
            if (!bDef.IsPlanted && PLANNED_WITH_WIP_STRUCTURE)
            {
                yield return wipStructure.AnimateSetupCO();
            }
            yield break;
        }

        wipStructure.ForceEmpty();

        if (PLANNED_WITH_ANIMATION)
        {
            float t = 0f;
            var startPos = building.transform.localPosition;
            var newPos = startPos;

            // t grows by deltaTime over period each frame; with a 1 second period at 60 frames per
            // second, the loop runs about 60 frames. The last frame can sample slightly past 1.
            while (t <= 1f)
            {
                t += Time.deltaTime / enterPlannedPeriod;
                newPos.y = startPos.y + enterPlannedCurve.Evaluate(t);
                building.SetLocalPos(newPos, true);
                yield return null;
            }

            // Snaps to the curve's end value, passing false as the second argument of SetLocalPos,
            // unlike the per-frame true.
            newPos.y = startPos.y + enterPlannedCurve.Evaluate(1f);
            building.SetLocalPos(newPos, false);
        }

        var fx = Game.I.specialFXHandler.LoadAndSpawnFX("EventAssets/Parametrized/Buildings/PAR_FXBuilding_SidePuff", 2f);
        building.PlaceHere(fx.gameObject, true);

        if (!bDef.IsPlanted && PLANNED_WITH_WIP_STRUCTURE)
        {
            yield return wipStructure.AnimateSetupCO();
        }
    }
    /// <summary>
    /// When the scaffold was already set up at planning time, nothing is done here; planted
    /// buildings never get a scaffold.
    /// </summary>
    public IEnumerator EnterWipCO(BuildingDefinition bDef)
    {
        if (PLANNED_WITH_WIP_STRUCTURE) yield break;
        wipStructure.ForceEmpty();
        if (!bDef.IsPlanted)
        {
            yield return wipStructure.AnimateSetupCO();
        }
    }

    /// <summary>
    /// Must agree with EnterSpecialActionCO: both cure actions always animate, while repair,
    /// upgrade, task and rebuild animate only when NEW_ACTION_ANIMATIONS is on, which it is not
    /// here.
    /// </summary>
    public bool HasSpecialActionAnim(WorkAction action)
    {
        switch (action)
        {
            case WorkAction.Repair:
            case WorkAction.Upgrade:
            case WorkAction.Task:
            case WorkAction.Rebuild:
                return NEW_ACTION_ANIMATIONS;
            case WorkAction.CureCSS:
            case WorkAction.CureBSS:
                return true;
            default: return false;
        }
    }

    /// <summary>
    /// Only the two cure actions play an enter animation; every other action ends immediately.
    /// </summary>
    public IEnumerator EnterSpecialActionCO(WorkAction action)
    {
        switch (action)
        {
            case WorkAction.Repair:
            case WorkAction.Upgrade:
            case WorkAction.Task:
            case WorkAction.Rebuild:
                yield break;
            case WorkAction.CureCSS:
            case WorkAction.CureBSS:
                yield return wipStructure.AnimateEnterSpecialCO(action);
                break;
        }
        yield break;
    }
    /// <summary>
    /// Uses the building's currently chosen action, so it must run before that choice is cleared.
    /// </summary>
    public IEnumerator ExitSpecialActionCO()
    {
        yield return wipStructure.AnimateExitSpecialCO(building.ActionChoice.action);
    }
    /// <summary>
    /// Planted buildings never show the scaffold; others show it at the current building stage.
    /// </summary>
    public void EnterStateWip()
    {
        if (!building.definition.IsPlanted)
        {
            wipStructure.Show();
            wipStructure.ForceStage(building.CurrentBuildingStage, building.MaxBuildingStage);
        }
        UpdateActivationFeedback();
    }
    public void ExitStateWip()
    {
        wipStructure.Hide();
    }

    public void EnterStateDismantling()
    {
        UpdateActivationFeedback();
    }

    public void EnterStateBuilt()
    {
        UpdateActivationFeedback();
    }
    public void ExitStateBuilt()
    {
    }


    /// <summary>
    /// The explosion plays only for non-planted buildings and never while loading or quitting, so
    /// restoring ruins from a save does not replay it.
    /// </summary>
    public void EnterStateRuins()
    {
        if (!building.definition.IsPlanted)
        {
            if (!Game.I.IsCurrentlyLoading && !Game.I.IsQuitting)
            {
                Explosion();
            }
        }

        UpdateActivationFeedback();
    }
    public void ExitStateRuins()
    {
        buildingSpriteFeedback.ExitStateRuins();
    }

    public void Explosion()
    {
        buildingSpriteFeedback.Explosion();
    }

    /// <summary>
    /// These wrappers only forward to the worker-count feedback methods.
    /// </summary>
    public void AddOneWorker_SendFloat()
    {
        Feedback_AddOneWorker();
    }
    public void RemoveOneWorker_SendFloat()
    {
        Feedback_RemoveOneWorker();
    }
    public void Feedback_AddOneWorker()
    {
        assignedPipoPopUp.AddOne();
    }
    public void Feedback_RemoveOneWorker()
    {
        assignedPipoPopUp.RemoveOne();
    }

    /// <summary>
    /// Both read the worker pop-up's first sprite, so it must hold at least one sprite.
    /// </summary>
    Vector3 GetAssignedPipoPopUpPos()
    {
        return assignedPipoPopUp.GetFirstSpriteTransform().position;
    }
    Transform GetAssignedPipoPopUpTr()
    {
        return assignedPipoPopUp.GetFirstSpriteTransform();
    }

    public void Warn_MissingResources(List<Resource> resourcesToCheck)
    {
    }

    /// <summary>
    /// Pulses each current output both in the global resource pool display and on this building's
    /// pop-up.
    /// </summary>
    public void Warn_MissingOutputResources()
    {
        for (int i = 0; i < building.NCurrentOutputs; ++i)
        {
            var res = building.outputResources[i];
            Game.I.resourcesPoolGui.PulseError(res);
            outResourcePopUps[i].PulseError();
        }
    }

    /// <summary>
    /// Pulses only the inputs the player cannot currently pay for; inputs that are affordable stay
    /// quiet.
    /// </summary>
    public void Warn_NoInputResources()
    {
        for (int i = 0; i < building.NCurrentInputs; ++i)
        {
            var res = building.GetInputResource(i);
            if (!Game.I.resourcesHandler.CanPayFor(res))
            {
                Game.I.resourcesPoolGui.PulseError(res);
                inResourcePopUps[i].PulseError();
            }
        }
    }
    /// <summary>
    /// Elder buildings pulse the missing-elder indicator and others pulse the busy workers; the
    /// local pop-up pulses only if it is already visible.
    /// </summary>
    public void Warn_NoWorker(JobDefinition jobDef = null, ClassDefinition classDef = null)
    {
        if (building.definition.IsForElder())
        {
            Game.I.ActionsUi.PulseMissingElder();
        }
        else
        {
            Game.I.ActionsUi.PulseBusyAndUnavailablePips(jobDef, classDef);
        }

        if (assignedPipoPopUp.IsShown())
        {
            assignedPipoPopUp.Pulse(PulseType.Error);
        }
    }

    public void Warn_MissingGrowth()
    {
        Game.I.ActionsUi.classesDict.Pulse(PulseType.Error);
    }

    public void Warn_BlockProduction()
    {
        dynamicProductionArrowPopUp.PulseBlocked();
    }

    public void Warn_AllPipsBlocked()
    {
        assignedPipoPopUp.Pulse(PulseType.Error);
    }

    /// <summary>
    /// Floating resources spawn from and return to this overlay's own transform.
    /// </summary>
    public Transform resourcesSpawnPivotTR
    {
        get
        {
            return transform;
        }
    }

    /// <summary>
    /// Informational and creature resources do not float. Others are set to their maximum and float
    /// from the pool to this building, optionally reserving them too.
    /// </summary>
    public void SpendResource(int sequentialIndex, Resource res, bool reserveToo)
    {
        if (res.type.IsInformational) return;
        if (res.IsCreature()) return;

        res.SetToMaximum();
        Game.I.floatingManager.GetResourceFromPool(resourcesSpawnPivotTR, res, reserveToo);
    }
    /// <summary>
    /// The resource floats back to the pool from the icon of the input pop-up at sequentialIndex,
    /// which must be in range.
    /// </summary>
    public void RestoreInputResource(int sequentialIndex, Resource res)
    {
        Game.I.floatingManager.SendResourceToPool(inResourcePopUps[sequentialIndex].IconTransform, res);
    }

    /// <summary>
    /// Sets the pop-up at index and floats the resource from it to the pool. An index past the
    /// pop-up count is logged and the float starts from this transform instead; for example, index
    /// 2 with two pop-ups logs and falls back.
    /// </summary>
    public void ProduceResource(Resource res, int index)
    {
        res.SetToMaximum();

        var resourcePivotTransform = transform;
        if (index >= outResourcePopUps.Length)
        {
            Debug.LogError($"Out resource pop ups too few for {building.name}, requesting index {index} and we have {outResourcePopUps.Length}", building.gameObject);
        }
        else
        {
            outResourcePopUps[index].Set(res);
            resourcePivotTransform = outResourcePopUps[index].transform;
        }
        Game.I.floatingManager.SendResourceToPool(resourcePivotTransform, res);
    }
    /// <summary>
    /// The resource goes to no destination and is not added to the pool.
    /// </summary>
    public void DissipateOutputResources(Resource res)
    {
        Game.I.floatingManager.DissipateResourceToTheVoid(res);
    }


    /// <summary>
    /// Snapshot of each output's max, used by UpdateProductionOutput to show how much each output
    /// changed.
    /// </summary>
    int[] previousMaxs;
    /// <summary>
    /// Refreshes the output pop-ups and then re-snapshots: from the defaults while planning or when
    /// no snapshot exists, otherwise from the current outputs.
    /// </summary>
    public void RegenerateMax()
    {
        if (building == null) return;

        RefreshOutResourcePopUps();

        if (building.IsState(BuildingState.Planning) || !previousMaxs.HasElements())
        {
            GatherMaxFrom(building.DefaultOutputResources);
        }
        else
        {
            GatherMaxFrom(building.outputResources);
        }
    }

    /// <summary>
    /// Copies each output's max into previousMaxs, reallocating only on a length change. For
    /// example, maxima 4 and 2 give [4, 2]. Empty or missing outputs leave a zero-length array.
    /// </summary>
    void GatherMaxFrom(Resource[] outputResources)
    {
        if (!outputResources.HasElements())
        {
            if (previousMaxs == null || previousMaxs.Length != 0) previousMaxs = new int[0];
            return;
        }
        if (previousMaxs == null || previousMaxs.Length != outputResources.Length) previousMaxs = new int[outputResources.Length];
        for (int i = 0; i < outputResources.Length; ++i)
        {
            previousMaxs[i] = outputResources[i].max;
        }
    }

    /// <summary>
    /// While true, the snapshot is not refreshed after a change, so later differences are measured
    /// from the held point and the output pop-ups are forced visible.
    /// </summary>
    bool productionHeld = false;

    /// <summary>
    /// Freezes the current maxima as the baseline for upcoming difference arrows.
    /// </summary>
    public void HoldCurrentProduction()
    {
        productionHeld = true;
        GatherMaxFrom(building.outputResources);
    }
    /// <summary>
    /// Ends the hold: hides the outputs unless the building is hovered, hides every difference
    /// arrow, and takes a fresh baseline.
    /// </summary>
    public void ReleaseCurrentProduction()
    {
        productionHeld = false;
        if (!building.IsBeingHovered()) HideOutResourcePopUps();
        if (outputArrowPopUps != null)
        {
            for (int i = 0; i < outputArrowPopUps.Length; ++i)
            {
                outputArrowPopUps[i].Hide();
            }
        }
        GatherMaxFrom(building.outputResources);
    }

    /// <summary>
    /// First tints each output's text against the defaults: below default is bad, above is good,
    /// equal is neutral. Then, for each output, it compares max with the snapshot. A difference
    /// shows the pop-ups with an arrow; for example, 3 becoming 5 shows +2. No difference hides
    /// that arrow.
    /// </summary>
    public void UpdateProductionOutput()
    {
        var outputResources = building.outputResources;
        if (!outputResources.HasElements()) return;

        var defaultOutputResources = building.DefaultOutputResources;

        for (int i = 0; i < outputResources.Length; ++i)
        {
            // Indexes the default outputs in step with the current ones, so the defaults must be
            // at least as long.
            if (outputResources[i].max < defaultOutputResources[i].max)
            {
                outResourcePopUps[i].SetTextBaseBad();
            }
            else if (outputResources[i].max > defaultOutputResources[i].max)
            {
                outResourcePopUps[i].SetTextBaseGood();
            }
            else
            {
                outResourcePopUps[i].SetTextBaseNeutral();
            }
        }

        if (building.IsState(BuildingState.Planning) || !previousMaxs.HasElements())
        {
            GatherMaxFrom(defaultOutputResources);
        }
        for (int i = 0; i < outputResources.Length; ++i)
        {
            // A snapshot shorter than the outputs is logged and that entry is skipped rather than
            // indexed out of range.
            if (previousMaxs.Length < outputResources.Length)
            {
                Debug.LogError(building.name + " has issues with previous max! It is " + previousMaxs.Length + " long, while output is " + outputResources.Length);
                continue;
            }
            var diff = outputResources[i].max - previousMaxs[i];
            if (diff == 0)
            {
                outputArrowPopUps[i].Hide();
                UpdateActivationFeedback();
                if (!building.IsBeingHovered()) HideOutResourcePopUps();
                continue;
            }
            else
            {
                UpdateActivationFeedback();
                // Outside placement the pop-ups show temporarily and hide after the delay; while a
                // position is being chosen they stay shown.
                var passTurnCondition = !Game.I.BuildingPlacementHandler.IsChoosingPosition();
                ShowOutResourcePopUps(passTurnCondition);
                outputArrowPopUps[i].ShowDifference(diff);
            }
        }
        // The baseline moves forward after each update unless production is held.
        if (!productionHeld)
        {
            GatherMaxFrom(building.outputResources);
        }
    }


    public void Enter()
    {
        UpdateActivationFeedback();
    }
    public void Exit()
    {
        UpdateActivationFeedback();
    }

    /// <summary>
    /// Makes the update paths and RefreshAnimationProduction return early, and pushes an all-hidden
    /// state once.
    /// </summary>
    public void ForceHideGUI()
    {

        hideAllGui = true;
        HideAllPopUps();
        ApplyShownChoices();
    }

    /// <summary>
    /// Only resets the staged flags; pop-ups stay as they are until ApplyShownChoices runs.
    /// </summary>
    public void HideAllPopUps()
    {
        ResetInitialDict();
    }
    /// <summary>
    /// Pushes each staged flag to its pop-up. In action-only mode the worker pop-up sits at the
    /// origin; otherwise it is raised 14 units. The planning panel shows only when the building is
    /// hovered outside pass-turn.
    /// </summary>
    public void ApplyShownChoices()
    {
        assignedPipoPopUp.Show(toBeShownDict[assignedPipoPopUp]);
        assignedPipoPopUp.tr.localPosition = showActionOnly ? Vector3.zero : new Vector3(0f, 14f, 0f);
        dynamicProductionArrowTr.SetActive(toBeShownDict[dynamicProductionArrowTr]);
        damagePopUp.SetActive(toBeShownDict[damagePopUp]);

        if (toBeShownDict[inResourcesContainerPopUp])
        {
            ShowInResourcePopUps(building);
        }
        else
        {
            HideInResourcePopUps();
        }
        if (toBeShownDict[outResourcesContainerPopUp])
        {
            ShowOutResourcePopUps(false);
        }
        else
        {
            HideOutResourcePopUps();
        }

        ShowWarningPopUp(toBeShownDict[warningPopUp]);

        var hideAndShowFade = isPassTurn || !building.IsBeingHovered();
        planningInfo.Show(!hideAndShowFade);
    }

    /// <summary>
    /// Runs even when the GUI is force-hidden, so the building sprite's state keeps updating.
    /// </summary>
    void UpdateFeedbackCommon()
    {
        buildingSpriteFeedback.RefreshState();
    }
    /// <summary>
    /// Stages the damage read-out: by default only when hovered and damaged or pavement, and with
    /// the hitpoints option on, whenever hovered. Pavement uses the definition's hitpoints as its
    /// maximum. Planned, planning and full-health buildings show one number; others show current
    /// over max, such as 7 of 10.
    /// </summary>
    public void ShowFeedbackCommon(bool hovered)
    {
        toBeShownDict[damagePopUp] = (building.IsDamaged || building.definition.isPavement) && hovered;

        if (OConfig.Instance.showHitpoints)
        {
            toBeShownDict[damagePopUp] = hovered;
        }


        var maxHitPoints = building.MaxHitpoints;
        if (building.definition.isPavement) maxHitPoints = building.definition.Hitpoints;

        if (building.IsState(BuildingState.Planned) || building.IsState(BuildingState.Planning) || building.CurrentHitpoints == building.MaxHitpoints)
        {
            damagePopUp.SetNumber(maxHitPoints);
        }
        else
        {
            damagePopUp.SetFactor(building.CurrentHitpoints, maxHitPoints);
        }
    }


    bool hideAllGui;

    /// <summary>
    /// Hovered path. It clears the staged flags, stages the common damage read-out, runs the
    /// per-state production method, and stages warnings with more info before applying.
    /// </summary>
    void UpdateFeedback_More()
    {
        UpdateFeedbackCommon();
        if (hideAllGui) return;

        HideAllPopUps();
        ShowFeedbackCommon(true);

        if (building.IsState(BuildingState.Built))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Built_Activated_More();
            }
            else
            {
                ShowProductionFeedbackFor_Built_Deactivated_More();
            }
        }
        else if (building.IsState(BuildingState.Planning))
        {
            ShowProductionFeedbackFor_Planning_Activated_More();
        }
        else if (building.IsState(BuildingState.Planned))
        {
            ShowProductionFeedbackFor_Planned_Activated_More();
        }
        else if (building.IsState(BuildingState.WIP))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Wip_Activated_More();
            }
            else
            {
                ShowProductionFeedbackFor_Wip_Deactivated_More();
            }
        }
        else if (building.IsState(BuildingState.Ruins))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Ruins_Activated_More();
            }
            else
            {
                ShowProductionFeedbackFor_Ruins_Deactivated_More();
            }
        }
        CheckShowWarningSigns(true);
        ApplyShownChoices();
    }
    /// <summary>
    /// Unhovered path; with the always-show option it uses the hovered path instead. Otherwise it
    /// mirrors it with the Less variants.
    /// </summary>
    void UpdateFeedback_Less()
    {
        if (showAlways)
        {
            UpdateFeedback_More();
            return;
        }
        UpdateFeedbackCommon();
        if (hideAllGui) return;

        HideAllPopUps();
        ShowFeedbackCommon(false);
        if (building.IsState(BuildingState.Built))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Built_Activated_Less();
            }
            else
            {
                ShowProductionFeedbackFor_Built_Deactivated_Less();
            }
        }
        else if (building.IsState(BuildingState.Planning))
        {
            ShowProductionFeedbackFor_Planning_Activated_Less();
        }
        else if (building.IsState(BuildingState.Planned))
        {
            ShowProductionFeedbackFor_Planned_Activated_Less();
        }
        else if (building.IsState(BuildingState.WIP))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Wip_Activated_Less();
            }
            else
            {
                ShowProductionFeedbackFor_Wip_Deactivated_Less();
            }
        }
        else if (building.IsState(BuildingState.Ruins))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Ruins_Activated_Less();
            }
            else
            {
                ShowProductionFeedbackFor_Ruins_Deactivated_Less();
            }
        }

        CheckShowWarningSigns();
        ApplyShownChoices();
    }
    /// <summary>
    /// Pass-turn path. It mirrors the others with the PassTurn variants, and warnings get more info
    /// only when the building is focused.
    /// </summary>
    void UpdateFeedback_PassTurn()
    {
        if (showAlways)
        {
            UpdateFeedback_More();
            return;
        }
        UpdateFeedbackCommon();
        if (hideAllGui) return;
        HideAllPopUps();
        ShowFeedbackCommon(false);
        if (building.IsState(BuildingState.Built))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Built_Activated_PassTurn();
            }
            else
            {
                ShowProductionFeedbackFor_Built_Deactivated_PassTurn();
            }
        }
        else if (building.IsState(BuildingState.Planning))
        {
            ShowProductionFeedbackFor_Planning_Activated_PassTurn();
        }
        else if (building.IsState(BuildingState.Planned))
        {
            ShowProductionFeedbackFor_Planned_Activated_PassTurn();
        }
        else if (building.IsState(BuildingState.WIP))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Wip_Activated_PassTurn();
            }
            else
            {
                ShowProductionFeedbackFor_Wip_Deactivated_PassTurn();
            }
        }
        else if (building.IsState(BuildingState.Ruins))
        {
            if (building.Activated)
            {
                ShowProductionFeedbackFor_Ruins_Activated_PassTurn();
            }
            else
            {
                ShowProductionFeedbackFor_Ruins_Deactivated_PassTurn();
            }
        }
        CheckShowWarningSigns(isFocused);
        ApplyShownChoices();
    }

    /// <summary>
    /// Planning preview: inputs appear greyed only if some affinity trait of the definition
    /// discounts inputs, and outputs show their maximum only.
    /// </summary>
    public void ShowProductionFeedbackFor_Planning_Activated_More()
    {
        foreach (var parameterizedTrait in building.definition.AllTraits.r)
        {
            var affinityTrait = parameterizedTrait.trait as AffinityBuilding_BuildingTrait;
            if (affinityTrait != null && affinityTrait.discountsInputs)
            {
                CheckShowInput(true, false);
                break;
            }
        }
        CheckShowOutput(true, true);
    }
    public void ShowProductionFeedbackFor_Planning_Activated_Less()
    {
    }
    public void ShowProductionFeedbackFor_Planning_Activated_PassTurn()
    {
    }
    /// <summary>
    /// A planned building hides its output and shows only the workers it will need.
    /// </summary>
    public void ShowProductionFeedbackFor_Planned_Activated_More()
    {
        CheckShowOutput(false);
        CheckShowWorkers(true);
        SetActiveSymbol(true);
    }
    public void ShowProductionFeedbackFor_Planned_Activated_Less()
    {
        SetActiveSymbol(true);
    }
    public void ShowProductionFeedbackFor_Planned_Activated_PassTurn()
    {
    }
    public void ShowProductionFeedbackFor_Wip_Activated_More()
    {
        CheckShowWorkers(true);
        SetActiveSymbol(true);
    }

    public void ShowProductionFeedbackFor_Wip_Activated_Less()
    {
        SetActiveSymbol(true);
    }

    public void ShowProductionFeedbackFor_Wip_Activated_PassTurn()
    {
    }

    /// <summary>
    /// The deactivated WIP variants stage output as hidden.
    /// </summary>
    public void ShowProductionFeedbackFor_Wip_Deactivated_More()
    {
        CheckShowOutput(false);
        CheckShowWorkers(true);
        SetActiveSymbol(false);
    }
    public void ShowProductionFeedbackFor_Wip_Deactivated_Less()
    {
        CheckShowOutput(false);
        SetActiveSymbol(false);
    }
    public void ShowProductionFeedbackFor_Wip_Deactivated_PassTurn()
    {
        CheckShowOutput(false);
        CheckShowOutput(false);
    }

    /// <summary>
    /// Ruins draw a shade only while hovered; the Less and pass-turn variants remove it.
    /// </summary>
    public void ShowProductionFeedbackFor_Ruins_Activated_More()
    {
        buildingSpriteFeedback.ShowShade();
        SetActiveSymbol(true);
    }
    public void ShowProductionFeedbackFor_Ruins_Activated_Less()
    {
        buildingSpriteFeedback.HideShade();
        SetActiveSymbol(true);
    }
    public void ShowProductionFeedbackFor_Ruins_Activated_PassTurn()
    {
        buildingSpriteFeedback.HideShade();
    }
    public void ShowProductionFeedbackFor_Ruins_Deactivated_More()
    {
        SetActiveSymbol(false);
        buildingSpriteFeedback.ShowShade();
    }
    public void ShowProductionFeedbackFor_Ruins_Deactivated_Less()
    {
        SetActiveSymbol(false);
        buildingSpriteFeedback.HideShade();
    }
    public void ShowProductionFeedbackFor_Ruins_Deactivated_PassTurn()
    {
        buildingSpriteFeedback.HideShade();
    }


    /// <summary>
    /// A hovered, activated, built building shows the full production set: given inputs, outputs,
    /// arrow and workers.
    /// </summary>
    public void ShowProductionFeedbackFor_Built_Activated_More()
    {
        if (verbose)
        {
            Debug.Log("BUILT ACTIVATED MORE");
        }
        CheckShowInput(true, true);
        CheckShowOutput(true);
        CheckShowArrow(true);
        CheckShowWorkers(true);
    }

    /// <summary>
    /// Workers are staged only when the building is in buildup, needs workers, or has a special
    /// action; the data is refreshed whenever showing is requested.
    /// </summary>
    void CheckShowWorkers(bool doShow)
    {
        if (doShow)
        {
            toBeShownDict[assignedPipoPopUp] = building.IsInBuildup || building.definition.NeedsWorkers() || building.ActionChoice.HasSpecialAction();
            assignedPipoPopUp.RefreshData(building);
        }
        else
        {
            toBeShownDict[assignedPipoPopUp] = false;
        }
    }

    public void ShowProductionFeedbackFor_Built_Activated_Less()
    {
        if (verbose)
        {
            Debug.Log("BUILT ACTIVATED LESS");
        }
        // With the hover-only production option on, an unhovered building stages no production
        // pop-ups.
        if (!GConfig.I.showProductionsOnlyWhenHovering)
        {
            CheckShowInput(true, true);
            CheckShowOutput(true);
            CheckShowWorkers(true);
        }
        SetActiveSymbol(true);
    }

    /// <summary>
    /// A building about to perform a special action shows nothing extra. Held production forces the
    /// outputs, and at night an unfocused building stops there.
    /// </summary>
    public void ShowProductionFeedbackFor_Built_Activated_PassTurn()
    {
        if (verbose)
        {
            Debug.Log("BUILT ACTIVATED PASS TURN");
        }
        if (building.WillPerformSpecialAction) return;
        if (productionHeld)
        {
            CheckShowOutput(true);
        }
        if (isNight && !isFocused) return;

        SetActiveSymbol(true);
    }


    /// <summary>
    /// Inputs are staged greyed, but single-stage productions re-stage them enabled when the
    /// building is in the middle of a multi-stage production.
    /// </summary>
    public void ShowProductionFeedbackFor_Built_Deactivated_More()
    {
        if (verbose)
        {
            Debug.Log("BUILT DEACTIVATED MORE");
        }
        CheckShowInput(true, false);
        if (building.IsProductionSingle())
        {
            CheckShowInput(true, building.IsInMiddleOfMultiStageProduction);
        }
        CheckShowOutput(true);
        CheckShowArrow(true);
        CheckShowWorkers(true);
    }

    /// <summary>
    /// Unhovered and deactivated: inputs follow the same greying rule, and outputs appear only for
    /// creature production.
    /// </summary>
    public void ShowProductionFeedbackFor_Built_Deactivated_Less()
    {
        if (verbose)
        {
            Debug.Log("BUILT DEACTIVATED LESS");
        }
        if (!GConfig.I.showProductionsOnlyWhenHovering)
        {
            CheckShowInput(true, false);
            if (building.IsProductionSingle())
            {
                CheckShowInput(true, building.IsInMiddleOfMultiStageProduction);
            }
            if (building.IsOfProductionType(ProductionType.Creatures))
            {
                CheckShowOutput(true);
            }
        }

    }
    /// <summary>
    /// Dynamic non-creature production shows inputs greyed and the outputs, plus the arrow once a
    /// stage has been reached. Otherwise, inputs appear only in the middle of a multi-stage
    /// production.
    /// </summary>
    public void ShowProductionFeedbackFor_Built_Deactivated_PassTurn()
    {
        if (verbose)
        {
            Debug.Log("BUILT DEACTIVATED pass turn");
        }
        if (productionHeld)
        {
            CheckShowOutput(true);
        }
        if (isNight && !isFocused) return;
        if (!building.IsOfProductionType(ProductionType.Creatures))
        {
            if (building.IsProductionDynamic())
            {
                if (building.CurrentProductionStage > 0) CheckShowArrow(true);
                CheckShowInput(true, false);
                CheckShowOutput(true);
                return;
            }
            else if (building.IsInMiddleOfMultiStageProduction)
            {
                CheckShowInput(true, building.IsInMiddleOfMultiStageProduction);
            }
        }
    }
    Color warningColor => ColorHelper.BrownRed;
    Color actionChosenColor => ColorHelper.ElfGreen;
    /// <summary>
    /// Decides the warning icon. Night or pass-turn hides it unless forced; cutscenes and placement
    /// (unless whileBuilding) hide it too. Otherwise a chosen special action is shown, and, when no
    /// action is chosen and reminders are on, each matching reminder overwrites the icon, so food
    /// wins over growth if both apply.
    /// </summary>
    public void CheckShowWarningSigns(bool showMoreInfo = false, bool whileBuilding = false, bool forceShowDuringPassTurn = false)
    {
        toBeShownDict[warningPopUp] = false;
        if (!forceShowDuringPassTurn && (isNight || isPassTurn))
        {
            toBeShownDict[warningPopUp] = false;
            return;
        }

        if (Game.I.GameCutscenesHandler.IsPlaying)
        {
            toBeShownDict[warningPopUp] = false;
            return;
        }
        if (Game.I.BuildingPlacementHandler.IsChoosingPosition() && !whileBuilding)
        {
            toBeShownDict[warningPopUp] = false;
            return;
        }

        // Null for non-dwellings, which is why the growth and food reminders check it first.
        var dwelling = building as BuildingDwelling;

        if (!whileBuilding && building.ActionChoice.HasSpecialAction())
        {
            ShowSpecialAction(building.ActionChoice);
        }

        if (OConfig.Instance.showActionReminders && !whileBuilding && !building.ActionChoice.HasAction())
        {
            if (GConfig.I.ShowGrowthReminder && dwelling.NotNull() && dwelling.IsInNeedOfAction_Growth(false) && !dwelling.IsGrowthBlocked)
            {
                SetWarningPopUpIcon(WarningChoice.GROWTH, warningColor);
            }
            if (GConfig.I.ShowFoodReminder && !GConfig.I.foodSeparatedFromBuildings && dwelling.NotNull() && dwelling.IsInNeedOfAction_Food())
            {
                SetWarningPopUpIcon(WarningChoice.FOOD, warningColor);
            }
            if (GConfig.I.ShowImportantActionReminder && Game.I.IsPlayTime() && building.NotNull())
            {

                // Each action logic is asked about this building by temporarily pointing its
                // building field here and restoring it afterwards, so the shared logic objects
                // keep their own binding.
                foreach (var key in Game.I.buildingsHandler.ActionLogicsDict.Keys)
                {
                    var actionLogic = Game.I.buildingsHandler.ActionLogicsDict[key];

                    var hackHoldBuilding = actionLogic.building;
                    actionLogic.building = building;
                    if (actionLogic.Important && actionLogic.SupportsAction(false))
                    {
                        ShowForcedAction(actionLogic.Action, actionLogic.Param, true);
                    }
                    actionLogic.building = hackHoldBuilding;
                }
            }
            // Reminds the player that a building it had preferred activated this turn now has
            // outputs but was auto-deactivated.
            if (GConfig.I.ShowAutoDeactivationReminder && building.definition.HasAnyOutputResources() && building._wePreferredItActivatedThisTurn)
            {
                var deactivatedIcon = Game.I.spritesHandler.GetGeneralIcon("activate_off");
                SetWarningPopUpIcon(WarningChoice.CUSTOM, warningColor, new GameElementFeedback(deactivatedIcon));
            }
            if (GConfig.I.ShowTrainingReminder && building.definition.IsProfessional && building._notifyJustBuilt)
            {
                var trainingIcon = Game.I.spritesHandler.GetGeneralIcon("trainprofession");
                SetWarningPopUpIcon(WarningChoice.CUSTOM, warningColor, new GameElementFeedback(trainingIcon));
            }
        }
        // The temporary pop-up's enabled flag is set to whether a temporary state icon exists, and
        // the same value picks between showing that icon and hiding the pop-up.
        if (tempWarningPopUp.enabled = building.TemporaryStateIcon.NotNull())
        {
            var sprite = building.TemporaryStateIcon;
            tempWarningPopUp.iconUI.AssignSprite(sprite);
            tempWarningPopUp.Show();
        }
        else
        {
            tempWarningPopUp.Hide();
        }
    }
    /// <summary>
    /// Shows a chosen action's icon in the warning pop-up, preferring its game-element data over
    /// the plain icon. Unless forced, it does nothing while the building is not hovered. Reminder
    /// actions use the warning colour and chosen ones green, while paused actions turn heather with
    /// a grey material.
    /// </summary>
    public void ShowSpecialAction(ActionChoice actionChoice, bool reminder = false, bool forceIt = false)
    {
        if (ActionChoice.VERBOSE_ASSIGN_ACTIONS)
        {
            Debug.LogError($"Showing special {actionChoice.action} at {building.name} with ged '{actionChoice.ged}' forced? {forceIt}", building.gameObject);
        }
        if (actionChoice.HasAction())
        {
            if (!forceIt && !building.IsBeingHovered()) return;

            GameElementFeedback gef;
            if (actionChoice.ged.NotNull())
            {
                gef = new GameElementFeedback(actionChoice.ged);
            }
            else
            {
                var specialIcon = actionChoice.Icon;
                gef = new GameElementFeedback(specialIcon);
            }
            var color = reminder ? warningColor : actionChosenColor;
            if (actionChoice.paused)
            {
                color = ColorHelper.Heather;
            }
            SetWarningPopUpIcon(WarningChoice.CUSTOM, color, gef: gef);
            if (actionChoice.paused)
            {
                warningPopUp.iconUI.iconUI.material = Game.I.materialHelper.grayMaterial;
            }
            else
            {
                warningPopUp.iconUI.iconUI.material = Game.I.materialHelper.uiMaterial;
            }
        }
        else
        {
            // With no action the warning pop-up is hidden directly, without going through the
            // staged flags.
            ShowWarningPopUp(false);
        }
    }

    /// <summary>
    /// Action-only mode and dwellings with separated food never stage inputs. The colour is applied
    /// even when hidden: enabled when the inputs are given, greyed otherwise.
    /// </summary>
    void CheckShowInput(bool doShow, bool isGiven)
    {
        if (showActionOnly)
        {
            toBeShownDict[inResourcesContainerPopUp] = false;
            return;
        }

        if (GConfig.I.foodSeparatedFromBuildings && building.definition.IsDwelling())
        {
            doShow = false;
        }

        toBeShownDict[inResourcesContainerPopUp] = doShow;
        SetInResourcePopUpsColorState(isGiven ? ColorState.Enabled : ColorState.GrayedOut);
    }
    /// <summary>
    /// Definitions without exchanges leave the output flag untouched, so it stays as the last reset
    /// left it. Held production and the always-show option force output on. The show-only-max mode
    /// is pushed to every pop-up before colouring.
    /// </summary>
    void CheckShowOutput(bool doShow, bool showOnlyMax = false)
    {

        if (!building.definition.HasExchanges)
        {
            return;
        }
        if (showActionOnly && !building.definition.IsDwelling())
        {
            toBeShownDict[outResourcesContainerPopUp] = false;
            return;
        }
        if (productionHeld) doShow = true;
        if (showAlways)
        {
            doShow = true;
        }

        toBeShownDict[outResourcesContainerPopUp] = doShow;
        for (int i = 0; i < outResourcePopUps.Length; ++i)
        {
            var pop = outResourcePopUps[i];
            pop.tmpShowOnlyMax = showOnlyMax;
            pop.Draw(false);
        }

        if (doShow)
        {
            if (building.IsState(BuildingState.Planned) || building.IsState(BuildingState.Planning))
            {
                SetOutResourcePopUpsColorState(ColorState.Enabled);
            }
            else
            {
                // Under the original scales rules, outputs light up only at max production stage;
                // every other type lights up when the building is activated.
                if (!GConfig.I.easierScalesMechanics && !GConfig.I.scalesLikeProducts && building.IsOfProductionType(ProductionType.Scales))
                {
                    SetOutResourcePopUpsColorState(building.HasReachedMaxProductionStage() ? ColorState.Enabled : ColorState.GrayedOut);
                }
                else
                {
                    SetOutResourcePopUpsColorState(building.Activated ? ColorState.Enabled : ColorState.GrayedOut);
                }
            }

        }
    }
    /// <summary>
    /// The arrow is suppressed in action-only mode, for dwellings with separated food, and for
    /// definitions without exchanges.
    /// </summary>
    void CheckShowArrow(bool choice)
    {
        if (showActionOnly)
        {
            toBeShownDict[dynamicProductionArrowTr] = false;
            return;
        }

        if (GConfig.I.foodSeparatedFromBuildings && building.definition.IsDwelling())
        {
            choice = false;
        }
        if (!building.definition.HasExchanges)
        {
            choice = false;
        }

        toBeShownDict[dynamicProductionArrowTr] = choice;
    }

    void SetAndShowActiveSymbol(bool activeChoice)
    {
        SetActiveSymbol(activeChoice);
    }

    public void DamageHit()
    {
        buildingSpriteFeedback.DamageHit();
    }

    /// <summary>
    /// Builds preview data as if the building were built, activated and hovered with the given
    /// action. When pausing is allowed and the building is mid special action, it keeps the real
    /// remaining turns so the preview matches the progress.
    /// </summary>
    public void ShowForcedAction(WorkAction action, int param = 0, bool reminder = false, bool showInfo = false, bool forceIt = false, bool forceShowCurrent = false)
    {
        var bfd = new BuildingFeedbackData() { building = building, actionChoice = Game.I.buildingsHandler.ExtractActionChoice(action, param, building), state = BuildingState.Built, activated = true, showMore = true };

        if (ActionLogic.ALLOW_PAUSING_ACTIONS && building.IsInMidSpecialAction)
        {
            bfd.actionChoice.remainingTurns = building.ActionChoice.remainingTurns;
        }
        SetForcedData(bfd, reminder, showInfo, forceIt, forceShowCurrent);
    }

    /// <summary>
    /// Use and NONE count as normal production: they show the production set, clear any forced
    /// planning data and optionally open the building info panel. Any other action shows its icon,
    /// stages production hidden without applying, forces the planning panel, then applies once.
    /// </summary>
    void SetForcedData(BuildingFeedbackData data, bool reminder = false, bool showInfo = false, bool forceIt = false, bool forceShowCurrent = false)
    {
        if (ActionChoice.VERBOSE_ASSIGN_ACTIONS)
        {
            Debug.LogError($"SET FORCED DATA {building.name} {data.actionChoice.action}.{data.actionChoice.param}");
        }

        if (data.actionChoice.action == WorkAction.Use || data.actionChoice.action == WorkAction.NONE)
        {
            ShowProduction(true);
            planningInfo.UnsetForcedData();
            if (showInfo)
            {
                Game.I.buildingInfo.SetDefinitionAndShow(data.building.definition, false, true, uiRectTr, building: data.building);
            }
        }
        else
        {
            ShowSpecialAction(data.actionChoice, reminder, forceIt);
            ShowProduction(false, false);
            planningInfo.SetForcedData(data, forceShowCurrent);
            ApplyShownChoices();
        }

    }
    /// <summary>
    /// Closes the info panel, drops the forced preview and recomputes the normal feedback.
    /// </summary>
    public void UnsetForcedData()
    {
        Game.I.buildingInfo.HideAndDeselect();
        planningInfo.UnsetForcedData();
        UpdateActivationFeedback();
    }

    public void ShowCustomAction(WorkAction action, bool showCurrent)
    {
        ShowCustomAction(new ActionChoice() { action = action }, showCurrent);
    }
    /// <summary>
    /// Shows the action's icon only when hovered, since it is not forced, and has the planning
    /// panel describe that action's state for this building.
    /// </summary>
    public void ShowCustomAction(ActionChoice ac, bool showCurrent)
    {
        ShowSpecialAction(ac);
        planningInfo.ShowActionState(ac, building, showCurrent);
    }
}
