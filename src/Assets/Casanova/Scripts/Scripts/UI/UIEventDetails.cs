/*
 * Shows the name, chosen outcome, effects, duration and danger level of a predicted event.
 * SetEventPrediction fills the panel's own widgets through the static SetEffects, then colours and
 * shows the level and rebuilds the layout. SetEffects takes the prediction's event logic or loads
 * it from the event's prefab. It follows the choice branch only when the event is a choice whose
 * saved path resolves.
 */
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class UIEventDetails : InteractableUIElement
{
    /// <summary>
    /// Singleton assigned in Awake before the base class wakes.
    /// </summary>
    private static UIEventDetails _instance;

    public static UIEventDetails I => _instance;

    public TextUI nameText;
    public TextUI choiceNameText;
    public EffectRecapUI effectRecapUI;
    public EventDurationUI durationUI;
    public ValuedIconUI levelUI;


    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public void SetEventPrediction(EventPrediction ePred, bool showResult)
    {
        // A null prediction leaves the panel as it was.
        if (ePred == null)
            return;
        // Falls back to the first EffectRecapUI among the children when none is assigned.
        if (effectRecapUI == null)
        {
            effectRecapUI = GetComponentInChildren<EffectRecapUI>();
        }

        SetEffects(ePred, 
            nameText,
            choiceNameText ,
            durationUI, 
            effectRecapUI,
            showResult);
        // Colour and text come from ShownLevel; the label is visible only when the prediction also
        // covers the event and the event shows its level.
        levelUI.textUI.color = ColorHelper.DangerHue(ePred.ShownLevel);
        int value = ePred.ShownLevel;
        levelUI.SetActive(ePred.PredictedAlsoTheEvent() && ePred.Event.ShowLevel);
        levelUI.SetText(LocalizationEngine.GetText("level_param", value.ToString()));
        // The layout is refreshed now and also marked for a later rebuild.
        UIUtils.RefreshLayout(uiRectTr);
        LayoutRebuilder.MarkLayoutForRebuild(uiRectTr);
    }

    /// <summary>
    /// The name and choice-name texts may be null and are then skipped; the recap and duration
    /// widgets are required.
    /// </summary>
    public static void SetEffects(EventPrediction ePred, TextUI nameTextUI , TextUI choiceNameTextUI,
        EventDurationUI eventDurationUI, EffectRecapUI effectRecapUI, bool showResult = false)
    {
        EventDefinition evt = ePred.Event;
        EventLogic elogic = null;
        if (ePred.EventLogic != null)
        {
            elogic = ePred.EventLogic;

        }
        else
        {
            elogic = EventController.LoadEventLogicPrefab(ePred.Event).GetComponent<EventLogic>();
        }
        bool hasChoice = false;
        EventChoice choice = null;
        // An empty choice path, or one GetChoice cannot resolve, falls back to the event-wide
        // branch.
        if (evt.IsChoice() && !string.IsNullOrEmpty(ePred.saveData.choicePath))
        {
            choice = elogic.GetChoice(ePred.saveData.choicePath);
            if (choice != null)
                hasChoice = true;
        }
        if (hasChoice)
        {
            if (nameTextUI.NotNull())
            {
                // The event name gets a colon so the outcome text reads after it.
                nameTextUI.Text = evt.GetPrettyName(false)+":";
            }

            if (choiceNameTextUI.NotNull())
            {
                // A missing localisation becomes an empty string.
                choiceNameTextUI.Text = LocalizationEngine.GetText(choice.OutcomeLocKey)??"";
                choiceNameTextUI.transform.parent.SetActive(true);
            }

            effectRecapUI.SetEffectsFromChoice(choice, true, showResult, false, ePred);
            
            eventDurationUI.SetDurationFromChoice(elogic,choice);
            // The duration is moved to the end so it sits after the effects.
            eventDurationUI.transform.SetAsLastSibling();
        }
        else
        {
            if (nameTextUI.NotNull())
            {
                nameTextUI.Text = evt.GetPrettyName(false);
                
            }

            if (choiceNameTextUI.NotNull())
            {
                choiceNameTextUI.transform.parent.SetActive(false);
            }
            effectRecapUI.SetEffectsFromEventLogic(elogic, showResult, false, ePred);
            eventDurationUI.SetDuration(elogic);
            eventDurationUI.transform.SetAsLastSibling();
            
            // Analytics are sent only in the event-wide branch and only when enabled in config.
            if (GConfig.I.sendAnalytics)
            {
                AnalyticsHelper.Send("event_effect", new Dictionary<string, object>
                {
                    { "scaleDef", evt.GetMainClass().name },
                    { "eventDef", evt.name },
                    { "selectionResult", elogic.eventDefinition.PotentialSelectionResult },
                    { "pips_current", Game.I.pipsHandler.NAliveAdultPips },
                    { "buildings_current", Game.I.buildingsHandler.currentBuildings.Count }
                }, true);
            }
        }
    }

}
