/*
 * Void-event version of the scale effect, changing threat scales without element targets. For
 * season events the amount grows with the year: ActualValue adds the current year to the magnitude
 * for non-apocalypse seasons. Perform skips the apocalypse, day 1 or earlier and repeat runs, then
 * either changes the scales directly or sends single-unit pops from a configured source.
 * RevertVoid undoes only temporary, non-seasonal changes. Check adds tests for season crossings
 * and upcoming threats on temporary changes, but limit checks use the stored value rather than
 * ActualValue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cat.Localization;
using System.Collections;

public class RaiseScaleVoidEventEffect : VoidEventEffect, IRiseScaleEffect
{
    /// <summary>
    /// When true, FlowType is Seasonal whatever else holds. The animated path then resets the scale
    /// to 0 before popping, and RevertVoid does nothing.
    /// </summary>
    public bool Season = false;
    public List<ScaleChange> scaleChanges = new List<ScaleChange>();

    // Used to position dialogue boxes to a different position
    public enum CustomPopTarget
    {
        None,
        Volcano
    }
    /// <summary>
    /// Volcano sends pops from the volcano's pivot; None defers to the global pop choice in
    /// GConfig.
    /// </summary>
    public CustomPopTarget customPopTarget = CustomPopTarget.None;

    private static float DELAY_TIME;

    public ResourceType AffectedScaleGem
    {
        get {
            // A good change looks up the gem for the negated value and a bad one for the value as
            // stored; a good change of -2 asks for the gem at 2.
            if (!scaleChanges[0].isGood)
            {
                return scaleChanges[0].scale.GetGemForValue(scaleChanges[0].value);
            }
            else
            {
                return scaleChanges[0].scale.GetGemForValue(-scaleChanges[0].value);
            }
        }
    }

    public override bool ShowOnlyIfHitTargets => false;

    public bool withAnimation = true;

    private bool alreadyPerformed = false;       // In Nov13 events fade to black if they keep checking elements, so we need to return right after the first execution
    public const float SCALES_ADDED_REALIZATION_TIME = 1f;

    public override string[] TooltipParams
    {
        get
        {
            // Temperature scales show a shared localized word instead of the gem name; the number
            // is the unsigned ActualValue of the first change.
            string typeName = AffectedScaleGem.GetPrettyName();
            if (AffectedScaleGem.RelatedScaleDef.eventClass.isTemperature)
            {
                typeName = Cat.Localization.LocalizationEngine.GetText("shared_temperature");
            }
            return new string[] { typeName, Mathf.Abs(EffectValue).ToString() };
        }
    }

    public override string Key
    {
        get
        {
            // A non-empty customKey replaces the whole generated key.
            if (!customKey.IsNullOrEmpty())
            {
                return customKey;
            }
            string ret = "event_effect_RaiseScale";
            ret += scaleChanges[0].isGood ? "_lower" : "_rise";
            if (RelatedEventLogic != null && RelatedEventLogic.GetEventDefinition().IsSeason())
            {
                ret += "_season";
            }
            else
            {
                ret += Temporary ? "_temp" : "_perm";
            }
            return ret;
        }
    }

    private int valueBonusPerYear
    {
        get {
            // The yearly bonus is 1 only for season events other than the apocalypse season; with
            // no related logic it is 0.
            if (RelatedEventLogic == null)
            {
                return 0;
            }
            var eDef = RelatedEventLogic.GetEventDefinition();
            if (eDef.season == global::Season.APOCALYPSE)
            {
                return 0;
            }
            if (eDef.IsSeason())
            {
                return 1;
            }
            return 0;
        }
    }

    bool Temporary
    {
        get
        {
            if (scaleChanges[0].isTemporary)
            {
                return true;
            }
            EventChoice choice = GetComponentInParent<EventChoice>();
            if (choice)
            {
                return EventDefinition.ThreatIsTemporary(choice.Duration);
            }
            return EventDefinition.ThreatIsTemporary(RelatedEventLogic.eventDefinition.Duration);
        }
    }

    private FlowType FlowType
    {
        get
        {
            // Season is checked before Temporary, so a seasonal effect never gets Temp even when
            // its first change is flagged temporary.
            if (Season)
            {
                return FlowType.Seasonal;
            }
            else if (Temporary)
            {
                return FlowType.Temp;
            }
            else if (GetComponentInParent<EventChoice>())
            {
                return FlowType.Snowball;
            }
            else if (!RelatedEventLogic.eventDefinition.IsRisk())
            {
                return FlowType.Flow;
            }
            else
            {
                return FlowType.Snowball;
            }
        }
    }

    public override EffectType EffectType
    {
        get
        {
            bool goodOne = scaleChanges[0].isGood;
            if (Temporary)
            {
                if (!goodOne)
                {
                    return EffectType.ScaleRiseTemp;
                }
                return EffectType.ScaleLowerTemp;
            }
            else
            {
                if (!goodOne)
                {
                    return EffectType.ScaleRise;
                }
                return EffectType.ScaleLower;
            }
        }
    }

    public override bool HasValue => true;

    /// <summary>
    /// EffectValue and the UI value include the yearly bonus, while ScaleValue below returns the
    /// stored value.
    /// </summary>
    public override int EffectValue => ActualValue(0);

    public override int GetEffectValueUI(bool result)
    {
        return ActualValue(0);
    }

    public override GameDefinitionType SelectionType => GameDefinitionType.ScaleDefinition;

    public int ActualValue(int index)
    {
        // Adds bonus times current year in the direction of the stored value. For example, -2 in
        // year 3 of a season event gives -2 + (-1)(1)(3) = -5, and in a non-season event it stays
        // -2. Mathf.Sign(0) is 1, so a stored 0 in a season event becomes +year.
        return scaleChanges[index].value + (int)Mathf.Sign(scaleChanges[index].value) * valueBonusPerYear * Game.I.yearController.GetCurrentYear();
    }

    public override IEnumerator Perform(List<VoidGameElement> targets)
    {
        if (Game.I.eventController.ApocalypseIsOn)
        {
            yield break;
        }

        // Nothing changes on day 1 or earlier.
        if (Game.CurrentDay <= 1)
        {
            yield break;
        }

        if (alreadyPerformed)
        {
            yield break;
        }

        // Set before any yield, so later calls on this instance return at once.
        alreadyPerformed = true;

        // The non-animated path changes each scale immediately by its full magnitude in one call,
        // with no pops and no wait.
        if (!withAnimation)
        {
            for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
            {
                ScaleDefinition scale = scaleChanges[iScale].scale;
                int value = ActualValue(iScale);

                bool isIncreasing = value > 0;
                value = Mathf.Abs(value);
                if (isIncreasing)
                {
                    Game.I.scalesHandler.Increase(scale, value, FlowType);
                }
                else
                {
                    Game.I.scalesHandler.Decrease(scale, value, FlowType);
                }
            }

            yield break;
        }

        // Waits for the sends to finish and then one more second; unlike the game-element version,
        // the fast pass-turn settings do not skip these waits.
        yield return SendScalesCO();
        yield return new WaitForSeconds(SCALES_ADDED_REALIZATION_TIME);
    }

    private IEnumerator SendScalesCO()
    {
        Transform fromTr = null;
        // Picks the pop source. Random starts a separate coroutine and leaves fromTr null, like
        // None. In both cases the loop below sends nothing and SendScalesCO ends at once.
        switch (customPopTarget)
        {
            case CustomPopTarget.None:
            default:
                var choice = GConfig.I.voidScalePopChoice;
                switch (choice)
                {
                    case GConfig.VoidScalePopChoice.None:
                        break;
                    case GConfig.VoidScalePopChoice.Elder:
                        fromTr = Game.I.elder.transform;
                        break;
                    case GConfig.VoidScalePopChoice.Random:
                        StartCoroutine(LaterRandomPopCO());
                        break;
                    case GConfig.VoidScalePopChoice.EventGUI:
                        fromTr = Game.I.eventGui.transform;
                        break;
                    case GConfig.VoidScalePopChoice.Prediction:
                        fromTr = Game.I.uiPredictionList.GetTodayUIPredictionTransform_OnArrivedEventGUI();
                        break;
                }
                break;
            case CustomPopTarget.Volcano:
                fromTr = Game.I.mapController.VolcanoController.popPivotTransform;
                break;
        }

        for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
        {
            if (fromTr != null)
            {
                int value = ActualValue(iScale);

                bool isIncreasing = value > 0;
                value = Mathf.Abs(value);
                // Seasonal flow first forces the scale to 0, so the pops start from zero instead
                // of the current value.
                if (FlowType == FlowType.Seasonal)
                {
                    Game.I.scalesHandler.ForceValue(scaleChanges[iScale].scale, 0, FlowType);
                }
                for (int i = 0; i < value; i++)
                {
                    Game.I.scalesHandlerGUI.PopSendAndChangeScaleFromEvent(fromTr, scaleChanges[iScale].scale, 1, 
                        isIncreasing, FlowType);
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
    }

    private IEnumerator LaterRandomPopCO()
    {
        for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
        {
            var fromPos = Vector3.zero;
            int value = ActualValue(iScale);

            bool isIncreasing = value > 0;
            value = Mathf.Abs(value);

            for (int i = 0; i < value; i++)
            {
                // Uses one shared random transform per step, so it needs at least as many entries
                // as the magnitude. Each transform is moved to a random grid coordinate scaled by
                // 0.8 before popping from it.
                Transform targetTr = RandomTransforms.Instance.randomTransforms[i];
                fromPos.x = CRandom.I.Float(Game.I.grid.leftX, Game.I.grid.rightX) * 0.8f;
                fromPos.y = CRandom.I.Float(Game.I.grid.bottomY, Game.I.grid.topY) * 0.8f;
                targetTr.position = fromPos;
                Game.I.scalesHandlerGUI.PopSendAndChangeScaleFromEvent(targetTr, scaleChanges[iScale].scale, 1, 
                    isIncreasing, FlowType);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    public override void RevertVoid()
    {
        // Only temporary, non-seasonal changes are undone; permanent and seasonal ones stay
        // applied.
        if (FlowType == FlowType.Seasonal)
        {
            return;
        }

        if (!Temporary)
        {
            return;
        }

        // Mirrors Perform's direct path with directions swapped. ActualValue is read at revert
        // time, so a year change since Perform alters the amount undone.
        if (!withAnimation)
        {
            for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
            {
                int value = ActualValue(iScale);

                bool isIncreasing = value > 0;
                value = Mathf.Abs(value);
                if (isIncreasing)
                {
                    Game.I.scalesHandler.Decrease(scaleChanges[iScale].scale, value, FlowType);
                }
                else
                {
                    Game.I.scalesHandler.Increase(scaleChanges[iScale].scale, value, FlowType);
                }
            }

            return;
        }

        for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
        {
            ScaleDefinition scale = scaleChanges[iScale].scale;
            int value = ActualValue(iScale);

            bool isIncreasing = value > 0;
            value = Mathf.Abs(value);

            // The animated revert pops each whole magnitude at once from the event's UI
            // prediction, logging and falling back to the elder when there is none.
            var logic = RelatedEventLogic;
            IUIPrediction uiPred = Game.I.uiPredictionList.GetUIPredictionForEventLogic(logic);
            Transform fromTr = null;
            if (uiPred == null)
            {
                Debug.LogError("Event had NULL ui pred, popping from elder transform instead");
                fromTr = Game.I.elder.transform;
            }
            else
            {
                fromTr = uiPred.transform;
            }
            Game.I.scalesHandlerGUI.PopGetAndChangeScaleFromEvent(fromTr, scale, value, !isIncreasing, FlowType);
        }
    }

    // For UI visualization only (icons or text)
    public ScaleDefinition ScaleDef { get { return scaleChanges[0].scale; } }
    public int ScaleValue { get { return scaleChanges[0].value; } }

    /// <summary>
    /// Appends a change; the first entry alone drives the tooltip, key, effect type and Check.
    /// </summary>
    public void AddScale(ScaleDefinition scale, int value, bool isGood, bool isTemporary = false)
    {
        scaleChanges.Add(new ScaleChange() { scale = scale, value = value, isGood = isGood, isTemporary = isTemporary });
    }

    public override bool Check(out string errorStr)
    {
        errorStr = "";
        // Season events always pass, and RelatedEventLogic must be set here.
        bool isSeasonal = RelatedEventLogic.GetEventDefinition().IsSeason();

        if (isSeasonal)
        {
            return true;
        }
        // Limits use the first change's stored value, not ActualValue: lowering fails at 1 or
        // less, raising fails at exactly MAX_SCALE_VALUE.
        int realVal = ScalesHandler.I.GetRawValue(scaleChanges[0].scale, true);
        if (scaleChanges[0].value < 0 && realVal <= 1)
        {
            errorStr = "Scale at 1 or less, cannot lower";
            return false;
        }
        if (scaleChanges[0].value > 0 && realVal == Config.MAX_SCALE_VALUE)
        {
            errorStr = "Scale already at max";
            return false;
        }

        // When a future event is being simulated, its predicted arrival turn replaces today, and
        // the window ends weatherEventsTurnsGood turns later. For example, arrival 10 with 3 turns
        // checks days 10 to 13.
        int hypDay = Game.CurrentDay;
        if (Game.I.eventController.SimulatingFutureEvent)
        {
            hypDay = Game.I.eventController.forcedIncomingPrediction.PredictedArrivalTurn;
        }
        int effectEnd = hypDay + GConfig.I.weatherEventsTurnsGood;

        // If the season will switch during the temp, block !
        if (Temporary && scaleChanges[0].scale.IsTemperature)
        {
            bool hotSeasonNow = MonoSingleton<YearController>.I.IsHotSeasonAt(hypDay);
            bool hotSeasonThen = MonoSingleton<YearController>.I.IsHotSeasonAt(effectEnd);
            if (hotSeasonNow != hotSeasonThen)
            {
                errorStr = "No Temperature weather if the Season will change switching domains";
                return false;
            }
        }

        if (Temporary && scaleChanges[0].isGood)
        {
            // If a good remporary weather cannot see an event coming up within N days, block it
            bool cond = Game.I.eventController.EventIsInRangeOfDays(scaleChanges[0].scale,
                new EventNature[] { EventNature.Apocalyptic, EventNature.Boss, EventNature.Risk, EventNature.ToBe, EventNature.Deadly}, 
                hypDay, hypDay + GConfig.I.weatherEventsTurnsGood);
            if (!cond)
            {
                errorStr = "No good weather if no bad event is coming up";
                return false;
            }
        }

        return true;
    }
    public override void ComputeActionValue(List<VoidGameElement> targets)
    {
        // Uses stored values rather than ActualValue, so the yearly season bonus is not counted.
        // Temporary effects are halved.
        float av = 0;

        for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
        {
            ScaleChange delta = scaleChanges[iScale];
            int multiplier = delta.isGood ? 1 : -1;
            av += multiplier * delta.value * BalanceHelper.ThreatChangeAV;
        }

        if (Temporary)
        {
            av /= 2f;
        }

        EventEffect.TotActionValue += av;
    }
    public override float EstimatedActionValue(int nTargets)
    {
        // Resets the shared static total first, so only this effect's value is returned.
        EventEffect.TotActionValue = 0f;
        ComputeActionValue(null);
        return EventEffect.TotActionValue;
    }
}
