/*
 * Moves threat scales on behalf of game-element events. A serializable ScaleChange records a
 * signed step count on one scale with good and temporary flags, and the effect holds a list of
 * them. Only the first entry drives the tooltip, localization key, effect type, UI value and
 * Check, while Perform, Revert and the action value use every entry. Temporariness comes from the
 * entry's flag, else from the duration of an enclosing EventChoice or of the related event
 * definition; together with choice and risk status it picks the FlowType given to the scales GUI.
 * Perform sends one unit per step from random targets and runs at most once per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sign of value is the direction, positive raising the scale and negative lowering it; its
/// magnitude is the number of single steps.
/// </summary>
[Serializable]
public class ScaleChange
{
    public int value;
    public ScaleDefinition scale;
    public bool isGood;
    public bool isTemporary;
}

public class RaiseScaleGameElementEventEffect : GameElementEventEffect, IRiseScaleEffect
{
    public List<ScaleChange> scaleChanges = new List<ScaleChange>();

    /// <summary>
    /// Gem for the first change's scale at its value; this and every other first-entry member
    /// require a non-empty scaleChanges.
    /// </summary>
    public ResourceType AffectedScaleGem => scaleChanges[0].scale.GetGemForValue(scaleChanges[0].value);

    public override bool ShowOnlyIfHitTargets => false;

    private bool alreadyPerformed = false;

    public const float SCALES_ADDED_REALIZATION_TIME = 2f;

    public override string[] TooltipParams
    {
        get
        {
            string typeName = AffectedScaleGem.GetPrettyName();
            // Temperature scales show a shared localized word instead of the gem name; the second
            // parameter drops the sign of the value.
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
            // Builds keys such as event_effect_RaiseScale_rise_temp: _lower for a good first
            // change and _rise otherwise, then _season for season events, else _temp or _perm.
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

    bool Temporary
    {
        get
        {
            if (scaleChanges[0].isTemporary)
            {
                return true;
            }
            // An enclosing EventChoice's duration wins over the event definition's; without a
            // choice, RelatedEventLogic must be set.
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
            // Checked in order: temporary gives Temp, any enclosing choice gives Snowball, a
            // non-risk event gives Flow and a risk event gives Snowball.
            if (Temporary)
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
            // Good changes map to the Lower types and bad ones to the Rise types, each temporary
            // or permanent, whatever the sign of value.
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

    public override int EffectValue => scaleChanges[0].value;

    public override int GetEffectValueUI(bool result)
    {
        return scaleChanges[0].value;
    }

    public override GameDefinitionType SelectionType => GameDefinitionType.ScaleDefinition;

    public override IEnumerator Perform(List<GameElement> targets)
    {
        // Nothing happens during the apocalypse. The flag is set before the first yield, so any
        // later Perform on this instance returns immediately.
        if (Game.I.eventController.ApocalypseIsOn)
        {
            yield break;
        }

        if (alreadyPerformed)
        {
            yield break;
        }
        alreadyPerformed = true;
        
        for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
        {
            int value = scaleChanges[iScale].value;

            bool isIncreasing = value > 0;
            value = Mathf.Abs(value);

            // Each step is a separate one-unit pop from a randomly chosen target, or from the
            // elder when the pick is null. Pops are 0.1 s apart unless animations are merged. For
            // example, value -3 sends three decreasing pops.
            for (int i = 0; i < value; i++)
            {
                GameElement from = RandomUtilities.ChooseOne(targets);
                if (from == null)
                {
                    from = Game.I.elder;
                }
                Game.I.scalesHandlerGUI.PopSendAndChangeScaleFromEvent(from.transform, scaleChanges[iScale].scale, 1, isIncreasing, FlowType);
                if (!TConfig.I.SuperFastPassTurn_MergeAnims)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        if (!TConfig.I.SuperFastPassTurn_MergeAnims)
        {
            // Holds for two seconds after the last pop unless animations are merged.
            yield return new WaitForSeconds(SCALES_ADDED_REALIZATION_TIME);
        }
    }

    public override void Revert(List<GameElement> targets)
    {
        // Undoes each change in one pop of its full magnitude in the opposite direction. The pop
        // comes from the event's UI prediction, or from the elder when there is none.
        // alreadyPerformed is not consulted.
        for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
        {
            ScaleDefinition scale = scaleChanges[iScale].scale;
            int value = scaleChanges[iScale].value;

            bool isIncreasing = value > 0;
            value = Mathf.Abs(value);

            var logic = RelatedEventLogic;
            IUIPrediction uiPred = Game.I.uiPredictionList.GetUIPredictionForEventLogic(logic);
            Transform source = uiPred != null ? uiPred.transform : Game.I.elder.transform;
            Game.I.scalesHandlerGUI.PopGetAndChangeScaleFromEvent(source, scale, value, !isIncreasing, FlowType);
        }
    }

    // For UI visualization only (icons or text)
    public ScaleDefinition ScaleDef { get { return scaleChanges[0].scale; } }
    public int ScaleValue { get { return scaleChanges[0].value; } }

    /// <summary>
    /// Appends a change; order matters because the first entry alone drives the UI text and Check.
    /// </summary>
    public void AddScale(ScaleDefinition scale, int value, bool isGood, bool isTemporary = false)
    {
        scaleChanges.Add(new ScaleChange() { scale = scale, value = value, isGood = isGood, isTemporary = isTemporary });
    }

    public override bool Check(out string errorStr)
    {
        errorStr = "";

        // Only the first change is checked: lowering fails when the raw value is 1 or less, and
        // raising fails at exactly MAX_SCALE_VALUE.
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

        return true;
    }
    public override void ComputeActionValue(List<GameElement> targets)
    {
        float av = 0;

        for (int iScale = 0; iScale < scaleChanges.Count; iScale++)
        {
            ScaleChange delta = scaleChanges[iScale];
            // Good changes add, and bad ones subtract, value times ThreatChangeAV, and temporary
            // effects count half. For example, a good change of 2 with ThreatChangeAV 3 adds 6, or
            // 3 if temporary.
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
        // The targets are not used by the computation, and resetting the shared total makes the
        // result this effect's value alone.
        EventEffect.TotActionValue = 0f;
        ComputeActionValue(null);
        return EventEffect.TotActionValue;
    }
}
