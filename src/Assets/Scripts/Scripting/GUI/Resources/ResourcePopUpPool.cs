/*
 * Displays one resource type in the resource pool: its current amount, cost and gain modifier
 * widgets, and a border coloured by the net change per turn. SetNextTurnGain and SetThisTurnCost
 * store their values, and RefreshTotalMod later adds them together, so it should run after both.
 * On hover or click, the static CurrentInfoMode, shared by every entry, picks between a production
 * breakdown panel and the ordinary tooltip. Building that panel also fills relatedBuildings.
 * Update and ActivateUp then use that list to either pulse those buildings or cycle through them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ResourcePopUpPool : ResourcePopUp
{
    public enum InfoMode
    {
        Description,
        Production
    }

    private static bool SHOW_MODIFICATIONS_ONLY_ON_HOVER = false;

    /// <summary>
    /// Static, so switching mode affects every pool entry at once; Enter and Activate branch on it.
    /// </summary>
    private static InfoMode CurrentInfoMode = InfoMode.Production;

    /// <summary>
    /// Hidden whenever ShowSingleResMods is on, because RefreshTotalMod then shows the net total in
    /// modNextTurnGain instead.
    /// </summary>
    public ModValueUI modThisTurnCost;

    public ModValueUI modNextTurnGain;

    public ModValueUI modFutureGain;

    public Image modNextTurnGainBG;

    /// <summary>
    /// Enabled only when the net per-turn change is non-zero; RefreshTotalMod sets its colour by
    /// the sign of that change.
    /// </summary>
    public Image BGBorder;

    /// <summary>
    /// In recap mode the modifier widgets appear only for positive values, and the secondary text
    /// shows the resource name.
    /// </summary>
    public bool IsRecap = false;

    GameElementInfoUI infoUI;
    /// <summary>
    /// Holds the negated cost, so adding it to currentNextTurnGain gives the net change: a gain of
    /// 5 and a cost of 3 are stored as 5 and -3, for a total of 2.
    /// </summary>
    int currentNextTurnCost;
    float currentNextTurnGain;

    /// <summary>
    /// Cursor passed by ref to PulseUtilities.PulseCycling, so successive short presses step
    /// through relatedBuildings.
    /// </summary>
    int zoomIndex;
    /// <summary>
    /// Rebuilt by ShowProductionDetails, with one entry per matching resource line whose max is
    /// above zero, so one building can appear more than once.
    /// </summary>
    List<GameElement> relatedBuildings = new List<GameElement>();

    /// <summary>
    /// Zeroes both stored modifiers before RefreshTotalMod, so the border starts disabled (total
    /// 0).
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        modNextTurnGain.SetActive(GConfig.I.resPoolShowNextTurnGain || IsRecap);
        SetThisTurnCost(0);
        SetNextTurnGain(0);
        RefreshTotalMod();
        SetClickable();
    }

    public override void Set(Resource res, GameElementDefinition overrideDef = null, bool skipLoc = false)
    {
        base.Set(res, overrideDef, skipLoc);
        if (infoUI.NotNull() && res.type.HasDynTraits)
        {
            infoUI.SetTraits(res.type.DynamicTraits.Pairs.ConvertAll(x => x.ptr).ToArray());
        }

        if (IsRecap)
        {
            secondTextUI.Text = res.type.GetPrettyName();
        }
    }

    /// <summary>
    /// The value is stored before the visibility checks, so RefreshTotalMod sees the cost even
    /// while this widget is hidden.
    /// </summary>
    public void SetThisTurnCost(int v)
    {
        currentNextTurnCost = -v;
        if (!OConfig.Instance.showResMods || OConfig.Instance.ShowSingleResMods)
        {
            modThisTurnCost.Hide();
        }
        else
        {
            modThisTurnCost.SetValue(v);
            if (IsRecap)
            {
                modThisTurnCost.Show(v > 0);
            }
        }
    }
    
    /// <summary>
    /// Nothing is stored here, so RefreshTotalMod ignores the average gain; modFutureGain is
    /// null-checked because it may be unassigned.
    /// </summary>
    public void SetAverageGain(int v)
    {
        if (!OConfig.Instance.showResMods)
        {
            modFutureGain.Hide();
        }
        else
        {
            if (modFutureGain && GConfig.I.resPoolShowAverageGain)
            {
                modFutureGain.SetValue(v);
                if (IsRecap)
                {
                    modFutureGain.Show(v > 0);
                }
            }
        }
    }

    /// <summary>
    /// In recap mode with ShowSingleResMods, the widget stays visible even for zero or negative
    /// values, because it then carries the net total.
    /// </summary>
    public void SetNextTurnGain(float v)
    {
        currentNextTurnGain = v;
        if (!OConfig.Instance.showResMods)
        {
            modNextTurnGain.Hide();
        }
        else
        {
            if (GConfig.I.resPoolShowNextTurnGain)
            {
                modNextTurnGain.SetValue(v);
                if (IsRecap)
                {
                    modNextTurnGain.Show(OConfig.Instance.ShowSingleResMods || v > 0);
                }
            }
        }
    }

    /// <summary>
    /// Turns the tooltip off so it does not overlap the production panel.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        if (CurrentInfoMode == InfoMode.Production)
        {
            GetComponent<OhTooltip>().enabled = false;
            ShowProductionDetails();
        }
    }

    /// <summary>
    /// Fills the shared extra-details panel in three passes: production per building definition,
    /// then a food-cost row, then spending per definition. For example, two buildings of one
    /// definition each producing 3 give a single row of 6, while a spending total of 4 is shown as
    /// -4. The panel's Hoverer is anchored to this entry's transform and kept on screen.
    /// </summary>
    private void ShowProductionDetails()
    {
        UIExtraDetails ui = Game.I.extraDetails;
        ui.SetActive(true);
        InfoContainerUI info = ui.Info;
        info.Show();

        info.SetTitleRaw(ResourceType.SpecificIcon, ResourceType.GetPrettyName());
        var hoverer = ui.GetComponent<Hoverer>();
        hoverer.hoverTransform = transform;
        hoverer.CheckLimits();

        relatedBuildings.Clear();
        // Grouping by definition ID merges all buildings of one kind into one row with a summed
        // total.
        foreach (var group in Game.I.buildingsHandler.currentBuildings.GroupBy(x => x.definition.ID))
        {
            int total = 0;
            foreach (var currentBuilding in group)
            {
                foreach (var gain in currentBuilding.GainingResLists)
                {
                    // Outputs of paused work actions are skipped, so only running production is
                    // counted; the spending pass below has no such check.
                    if (BuildingsHandler.IsOutputPaused(currentBuilding, gain.WorkAction))
                    {
                        continue;
                    }
                    foreach (var resource in gain.Resources)
                    {
                        if (resource.type.ID == ResourceType.ID)
                        {
                            total += resource.max;
                            if (resource.max > 0) { relatedBuildings.Add(currentBuilding); }
                        }
                    }
                }
            }

            // Rows are added for any non-zero total, so negative sums are listed too.
            if (total != 0)
            {
                var loc = new LocKey("resource_production_building", group.First().definition.GetPrettyName(),
                    total.ToNumberString());
                info.AddItemWithCustomLocs(group.First().definition, loc);
            }
        }

        var foodCost = Game.I.buildingsHandler.FoodCostFor(ResourceType);
        if (foodCost > 0)
        {
            var loc = new LocKey("resource_production_food", (-foodCost).ToNumberString());
            info.AddItem(Game.I.spritesHandler.GetGeneralIcon("food"), loc);
        }

        foreach (var group in Game.I.buildingsHandler.currentBuildings.GroupBy(x => x.definition.ID))
        {
            int total = 0;
            foreach (var currentBuilding in group)
            {
                foreach (var spending in currentBuilding.SpendingResLists)
                {
                    foreach (var resource in spending.Resources)
                    {
                        if (resource.type.ID == ResourceType.ID)
                        {
                            total += resource.max;
                            if (resource.max > 0) { relatedBuildings.Add(currentBuilding); }
                        }
                    }
                }
            }

            if (total != 0)
            {
                var loc = new LocKey("resource_production_building", group.First().definition.GetPrettyName(),
                    (-total).ToNumberString());

                info.AddItemWithCustomLocs(group.First().definition, loc);
            }
        }
    }

    /// <summary>
    /// Hovering out always closes the panel, whichever mode is active.
    /// </summary>
    public override void Exit()
    {
        base.Exit();
        HideProductionDetails();
    }

    public void HideProductionDetails()
    {
        UIExtraDetails ui = Game.I.extraDetails;
        ui.SetActive(false);
        ui.Info.Show(false);
    }

    /// <summary>
    /// In Description mode a click closes the panel and hands over to the tooltip. In cheat modes,
    /// Shift+click removes the whole current amount and a plain click adds 10, after which every
    /// pool entry is refreshed.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        Game.I.audioController.Play("ui_button_click");
        if (CurrentInfoMode == InfoMode.Production)
        {
            ShowProductionDetails();
            GetComponent<OhTooltip>().enabled = false;
        }

        if (CurrentInfoMode == InfoMode.Description)
        {
            HideProductionDetails();
            GetComponent<OhTooltip>().enabled = true;
        }

        if (TConfig.I.CheatModeOn || TConfig.I.CheatForLocalization)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                Game.I.resourcesHandler.Remove(ResourceType, Game.I.resourcesHandler.GetCurrentResourceValueForType(ResourceType, true));
            }
            else
            {
                Game.I.resourcesHandler.AddCheatResources(new List<Resource>{new(ResourceType, 10)});
            }
            Game.I.resourcesPoolGui.RefreshShownKnownPopUps();
        }
    }

    public void PulsePoolUI()
    {
        PulseCorrect();
        SquashIt(iconUI, dataBgImageUI);
    }

    /// <summary>
    /// Flashes the data background for a quarter second, then sets it to the resting colour.
    /// </summary>
    IEnumerator PulsePoolUICO()
    {
        dataBgImageUI.color = ColorHelper.Atlantis;
        yield return new WaitForSeconds(0.25f);
        dataBgImageUI.color = ColorHelper.Dell;
    }

    /// <summary>
    /// Current and max are zeroed first, so a hidden entry does not keep a stale amount.
    /// </summary>
    public override void Hide()
    {
        SetCurrentAndMax(0);
        base.Hide();
    }

    public override void Show()
    {
        base.Show();
    }

    /// <summary>
    /// Uses the values last stored by SetNextTurnGain and SetThisTurnCost. resetPostSetting
    /// re-applies the widget layout after options change: in single mode the cost widget is hidden,
    /// otherwise both widgets get their separate stored values back.
    /// </summary>
    public void RefreshTotalMod(bool resetPostSetting = false)
    {
        var totalMod = currentNextTurnGain + currentNextTurnCost;
        BGBorder.enabled = totalMod != 0;
        BGBorder.color = totalMod > 0 ? ColorHelper.Christi : ColorHelper.Plum;
        if (OConfig.Instance.ShowSingleResMods)
        {
            modNextTurnGain.SetValue(totalMod);
            modNextTurnGainBG.color = totalMod > 0 ? ColorHelper.Rope : ColorHelper.Mandy;
            if (resetPostSetting)
            {
                modThisTurnCost.Hide();
            }
        }
        else
        {
            if (resetPostSetting)
            {
                modNextTurnGain.SetValue(currentNextTurnGain);
                modThisTurnCost.SetValue(currentNextTurnCost);
            }
        }
    }

    /// <summary>
    /// Set by Update once the press passes the hold threshold; ActivateUp reads it to decide
    /// between cycling and ending the desaturated pulse.
    /// </summary>
    bool triggeredHoldAction = false;
    /// <summary>
    /// A short press cycles the camera pulse through relatedBuildings, while a long press ends the
    /// desaturated highlight. Both cases reset the hold state for the next press.
    /// </summary>
    public override void ActivateUp()
    {
        base.ActivateUp();
        if (!triggeredHoldAction)
        {
            PulseUtilities.PulseCycling(relatedBuildings, ref zoomIndex);
        }
        else
        {
            PulseUtilities.DisablePulseDesaturated();
        }
        holdTime = 0;
        isHolding = false;
        triggeredHoldAction = false;
    }

    float holdTime = 0;
    /// <summary>
    /// Time is accumulated only while held, and the highlight fires once per press. For example,
    /// with uiHoldTime 0.5 at 60 fps it triggers on about the 30th frame.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (isHolding)
        {
            holdTime += Time.deltaTime;
            if (!triggeredHoldAction)
            {
                if (holdTime >= OConfig.Instance.uiHoldTime)
                {
                    triggeredHoldAction = true;
                    PulseUtilities.EnablePulseDesaturated(relatedBuildings, PulseType.Neutral);
                }
            }
        }
    }
}
