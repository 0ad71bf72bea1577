/*
 * Shows one EventPrediction as an icon in the prediction list. It slides in and out between two
 * pivots, pulses to mark reveal, prevention or fulfilment, and on hover shows the shared event
 * details panel and, for the next prediction of its scale, the threat level. SetPrediction must
 * come first, because most members read eventPrediction without a null check. Changes to
 * _isPerforming, _hasBeenRevealed or the prediction's prevented and fulfilled flags are followed
 * by UpdateStatus, which picks the icon, the counter text and a tooltip key through SetStatus; the
 * tooltip text itself is built only when OnRefreshTooltip runs.
 */
using System.Collections;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class UIPrediction : InteractableUIElement, IUIPrediction
{
    /// <summary>
    /// Passed to the shared details panel each time it is filled on hover.
    /// </summary>
    public static bool SHOW_PAST_EVENT_RESULTS = true;
    
    /// <summary>
    /// When set, UpdateStatus only shows the remaining-turns text and skips all the per-phase
    /// logic.
    /// </summary>
    public bool ActiveEventPrediction;

    public MoveFloat upDownMove;

    public Transform upPivot;
    public Transform downPivot;

    public Vector2 eventDetailsOffset;

    //assets
    public Image preventedIconUI;
    public Image tagIcon;
    public Image tagIcon2;

    public Sprite nextComingIcon;

    public Sprite incomingNowIcon;

    public Sprite preventedIcon;

    public Sprite luckyIcon;
    public Sprite performingIcon;

    public Sprite fulfilledEffectingIcon;
    public Sprite fulfilledChangingIcon;

    public Image preventableBG;
    public Image iconUI;
    public GameObject valuePivot;
    public TextUI valueTextUI;

    [Header("Timings")]
    public float preventedRealizationTime = 2;

    public float removeContinuousInitialWait = 1;
    public float removeContinuousAnimationWait = 4;

    public GameObject threatValuePivot;
    public ValuedIconUI threatValueUI;

    private EventPrediction eventPrediction;
    /// <summary>
    /// Set by StartPredictionBattleCO and cleared by PredictionRevealCO; UpdateStatus reads it only
    /// before the reveal.
    /// </summary>
    private bool _isPerforming;
    /// <summary>
    /// Set by either reveal path; it gates the prevented styling, the details panel and the status
    /// branches that run after the reveal.
    /// </summary>
    private bool _hasBeenRevealed;

    public UIEventDetails uiEventDetails => Game.I.uiPredictionList.UIEventDetails;

    public Transform targetPivot => iconUI.transform;

    public EventPrediction EventPrediction => eventPrediction;

    public EventLogic EventLogic => eventPrediction.EventLogic;

    public ScaleDefinition EventScale => eventPrediction.ScaleDef;
    
    
    private bool hasBeenPrevented => eventPrediction.WasCompletelyPrevented();

    public void SetPrediction(EventPrediction _eventPrediction)
    {
        HideLevel();
        
        eventPrediction = _eventPrediction;
        name = "UIPrediction_" + _eventPrediction.GetAvailableName();
        // The details panel is shared by the whole list, so it is hidden whenever a prediction is
        // swapped in.
        uiEventDetails.Hide();
        UpdateStatus();
    }

    public void Destroy()
    {
        // Unity's overloaded equality treats a destroyed object as null, so a second call does
        // nothing; the call with an argument resolves to UnityEngine.Object.Destroy, not to this
        // method.
        if (gameObject == null) return;
        Destroy(gameObject);
    }

    public IEnumerator MoveAppearCO()
    {
        upDownMove.CurrentTargetPos = downPivot.position;

        // The move runs as a coroutine on upDownMove itself, and ForceTo then places it exactly on
        // the pivot.
        yield return upDownMove.StartCoroutine(upDownMove.MoveCO());

        upDownMove.ForceTo(downPivot);
    }

    public IEnumerator MoveDisappearCO()
    {
        upDownMove.CurrentTargetPos = upPivot.position;

        yield return upDownMove.StartCoroutine(upDownMove.MoveCO());

        upDownMove.ForceTo(upPivot);
    }

    public void ForceAppear()
    {
        upDownMove.transform.position = downPivot.position;
        // Only the appear path refreshes the status.
        UpdateStatus();
    }

    public void ForceDisappear()
    {
        upDownMove.transform.position = upPivot.position;
    }

    public IEnumerator PredictionRevealCO()
    {
        yield return PulseCO(PulseColor.WHITE, 1);
        _isPerforming = false;
        InternalHasRevealed();
    }

    public void ForceHasRevealed()
    {
        // Unlike PredictionRevealCO, this skips the pulse and also marks the saved data as passed.
        EventPrediction.saveData.passed = true;
        InternalHasRevealed();
    }

    private void InternalHasRevealed()
    {
        _hasBeenRevealed = true;
        UpdateStatus();
        // CheckActives runs after the status refresh and acts only on fulfilled predictions.
        CheckActives();
    }

    public void CheckActives()
    {
        if (!EventPrediction.WasFulfilled()) return;

        // The three checks are independent, so an event that matches several categories is
        // registered with each of them.
        if (EventPrediction.Event.IsMinor)
        {
            Game.I.uiPredictionList.SetActiveMinor(EventPrediction);
        }

        if (EventPrediction.Event.IsWeather())
        {
            Game.I.uiPredictionList.SetActiveWeather(EventPrediction);
        }

        if (EventPrediction.Event.IsSeason())
        {
            Game.I.uiPredictionList.SetActiveSeason(EventPrediction);
        }
    }

    public bool IsToday()
    {
        // Counts are relative: 0 turns before arrival means today and 1 means tomorrow.
        return eventPrediction.turnsBeforeArrival == 0;
    }

    public bool IsTomorrow()
    {
        return eventPrediction.turnsBeforeArrival == 1;
    }

    public int DayOfArrival => eventPrediction.DayOfArrival;

    public bool IsInThePast()
    {
        return eventPrediction.IsPassed();
    }

    public bool Continuous => eventPrediction.Continuous;

    public bool EventLogicIsFinished()
    {
        // Returns false instead of throwing when the prediction or its logic is missing.
        return eventPrediction != null && eventPrediction.EventLogic != null && eventPrediction.EventLogic.HasFinishedRemainingTurns();
    }

    public IEnumerator StartPredictionBattleCO()
    {
        _isPerforming = true;
        UpdateStatus();
        // Finishes without waiting; only the flag and the refreshed status matter.
        yield break;
    }

    public IEnumerator EventIsPreventedCO()
    {
		yield return PulseCO(PulseColor.GREEN, 3);
		
		Game.I.WholeVillage_Dance();

		// The prevented flag is set only after the pulse and the dance, and UpdateStatus follows
		// so the icon shows the prevention.
		this.EventPrediction.SetPrevented();
		UpdateStatus();
    }

    public IEnumerator EventIsFulfilledCO(bool forceLucky)
    {
        // forceLucky changes only the pulse colour and the elder's animation; SetFulfilled runs in
        // both cases.
        if (forceLucky || eventPrediction.Event.IsLucky())
        {
            yield return PulseCO(PulseColor.YELLOW, 3);
            Game.I.elder.SetAnimation(AnimChoice.Dance);
        }
        else
        {
            yield return PulseCO(PulseColor.RED, 3);
            Game.I.elder.SetAnimation(AnimChoice.Scared);
        }

        eventPrediction.SetFulfilled();
        UpdateStatus();
    }

    public IEnumerator PulseCO(PulseColor pulseColor, int nPulses = 3)
    {
		yield return PulseMaterialCO(iconUI, pulseColor, PulseColor.NONE, 0, nPulses);
	}

    private void UpdateEventDetails()
    {
        uiEventDetails.SetEventPrediction(eventPrediction, SHOW_PAST_EVENT_RESULTS);

        // Creates the tooltip on first use, then turns it off while the details panel is shown;
        // SetStatus turns it on again.
        if (tooltipRef.isNull)
            tooltip = this.GetOrAddComponent<OhTooltip>();
        tooltip.enabled = false;
    }

    public IEnumerator RemovePredictionCO()
    {
        yield return StartCoroutine(MoveDisappearCO());
    }

    /// <summary>
    /// Details are shown only after the reveal and never for a completely prevented event.
    /// </summary>
    private bool ShouldShowEventDetails => _hasBeenRevealed && !hasBeenPrevented;
    
    public override void Enter()
    {
        base.Enter();

        if (ShouldShowEventDetails)
        {
            uiEventDetails.Show();
            UpdateEventDetails();
            
            // Anchors the shared panel's hoverer to this element and checks its screen limits
            // again.
            var hoverer = uiEventDetails.GetComponent<Hoverer>();
            hoverer.hoverTransform = transform;
            hoverer.CheckLimits();
        }

        // The threat level is shown only when the event controller reports this prediction as the
        // next one of its scale.
        var ep = Game.I.eventController.NextPredictionOfScale(eventPrediction.ScaleDef);

        if (eventPrediction == ep)
        {
            ShowLevel();
        }
    }

    public override void Exit()
    {
        uiEventDetails.Show(false);
        HideLevel();
        base.Exit();
    }

    public void UpdateStatus()
    {
        if (ActiveEventPrediction)
        {
            // In active mode, a missing prediction or event leaves the display unchanged.
            if (eventPrediction == null)
                return;

            if (eventPrediction.Event == null)
                return;

            // Keeps the current sprite; the text is the remaining-turns string and the key carries
            // the duration, so Duration 3 gives event_duration_3.
            SetStatus(iconUI.sprite, eventPrediction.EventLogic.GetRemainingTurnsString(), $"event_duration_{eventPrediction.Duration}");
            RefreshAgepedia();
            return;
        }

        //the Active is Off
        if (preventableBG != null)
        {
            // The base colour comes from preventability; after the reveal it is replaced by the
            // prevented colour, otherwise by the nature colour for lucky or minor events.
            preventableBG.color = ColorHelper.PreventableColor(eventPrediction.IsPreventable());
            if (_hasBeenRevealed && eventPrediction.WasCompletelyPrevented())
            {
                preventableBG.color = ColorHelper.PreventedColor;
            }
            else if (eventPrediction.IsLucky() || eventPrediction.IsMinor)
            {
                preventableBG.color = ColorHelper.EventNatureColor(eventPrediction.nature);
            }
        }

        preventedIconUI.enabled = _hasBeenRevealed && EventPrediction.WasCompletelyPrevented();

        //assign values
        if (eventPrediction.NotYetArrived)
        {
            // Before arrival the counter shows the turns left: with 1 the key is
            // clock_next_coming, and with 3 it is clock_waiting and the text is "3".
            var tooltipTail = eventPrediction.turnsBeforeArrival == 1 ? "clock_next_coming" : "clock_waiting";
            SetStatus(eventPrediction.IncomingVisionIcon, eventPrediction.turnsBeforeArrival.ToString(),
                tooltipTail);
            return;
        }

        // Events that have arrived but are not revealed show no counter; the key only says whether
        // the event is being performed.
        if (!_hasBeenRevealed)
        {
            if (!_isPerforming)
            {
                SetStatus(eventPrediction.IncomingVisionIcon, "",
                    "clock_next_coming");
            }
            else
            {
                SetStatus(eventPrediction.IncomingVisionIcon, "", "clock_performing");
            }

            return;
        }
        
		RefreshAgepedia();
		
		// From here on the event is revealed; each branch returns after one SetStatus, so the
		// first one that matches sets the icon.
		if (eventPrediction.PredictedAlsoTheEvent() && eventPrediction.Event.IsMinor)
        {
            var icon = SpritesHandler.Instance.GetIcon(eventPrediction.IncomingNature);
            SetStatus(icon, "", "clock_minor");
            return;
        }


        if (EventPrediction.IsLucky())
        {
            var newIcon = SpritesHandler.Instance.GetIcon(EventNature.Lucky);
            SetStatus(newIcon, "", "clock_lucky");
            return;
        }

        if (eventPrediction.IsLucky() && !GConfig.I.PreventedBecomesLucky)
        {
            var newIcon = SpritesHandler.Instance.GetIcon(EventNature.Lucky);
            SetStatus(newIcon, "", "clock_lucky");
            return;
        }


        if (eventPrediction.WasCompletelyPrevented())
        {
            var newIcon = SpritesHandler.Instance.GetIcon(eventPrediction.IncomingNature);
            SetStatus(newIcon, "",
                "event_completely_prevented");
            return;
        }

        //normalCase
        {
            // Default case: the icon follows the event's own nature and the tooltip key follows
            // its duration.
            var newIcon = SpritesHandler.Instance.GetIcon(eventPrediction.Event.Nature);

            SetStatus(newIcon, "", $"event_duration_{eventPrediction.Duration}");
        }
    }

    private void RefreshAgepedia()
    {
        // Adds the component if it is missing and points it at the current event.
        var ap = this.GetOrAddComponent<ActivateAgepedia>();
        ap.def = EventPrediction.Event;
    }

    public void ShowLevel()
    {
        if (threatValuePivot != null)
        {
            // The pivot is visible only for events whose identity was predicted and which allow a
            // level, but the number and colour are set in every case.
            threatValuePivot.SetActive(eventPrediction.PredictedAlsoTheEvent() && eventPrediction.Event.ShowLevel);
            var level = eventPrediction.ShownLevel;
            threatValueUI.SetNumber(level);
            threatValueUI.iconUI.color = eventPrediction.eventClass.CurrentColor;
        }
    }

    public void HideLevel()
    {
        if (threatValuePivot != null)
        {
            threatValuePivot.SetActive(false);
        }
    }

    /// <summary>
    /// Hint identifier passed to the instructions handler.
    /// </summary>
    public const int HINT_EventLevel = 99;

    private Ref<OhTooltip> tooltipRef;
    /// <summary>
    /// Goes through a Ref wrapper, so null checks use tooltipRef.isNull.
    /// </summary>
    private OhTooltip tooltip { get => tooltipRef.reference; set => tooltipRef.Set(value); }
    /// <summary>
    /// Stored by SetStatus and read back when the tooltip refreshes.
    /// </summary>
    private string _tooltipKey;

    private void SetStatus(Sprite icon, string valueText, string tooltipKey)
    {
        SetStatus(icon, valueText, tooltipKey, Color.white);
    }

    private void SetStatus(Sprite icon, string valueText, string tooltipKey, Color color)
    {
        if (tooltipRef.isNull)
            tooltipRef.Set(this.GetOrAddComponent<OhTooltip>());
        // The text is filled later through OnRefreshTooltip; enabling the tooltip here undoes the
        // disable done in UpdateEventDetails.
        tooltip.onRefresh = OnRefreshTooltip;
        tooltip.enabled = true;

        _tooltipKey = tooltipKey;

        CheckUnlockInstructions();

        // A null sprite hides the icon instead of showing an empty image.
        iconUI.enabled = icon.NotNull();
        iconUI.AssignSprite(icon);
        iconUI.color = color;
        valueTextUI.Text = valueText;

        if (valuePivot != null)
        {
            // An empty value hides the whole counter pivot.
            valuePivot.SetActive(!string.IsNullOrEmpty(valueText));
        }

        // tagIcon2 is only set when tagIcon exists. The first trait is read without a length
        // check, so a predicted event is expected to have at least one trait; the second tag needs
        // two or more.
        if (tagIcon.NotNull())
        {
            tagIcon.enabled = false;
            if (eventPrediction.PredictedAlsoTheEvent())
            {
                tagIcon.enabled = true;
                tagIcon.AssignSprite(eventPrediction.Event.traits[0].SpecificIcon);
            }
            
            tagIcon2.enabled = false;
            if (eventPrediction.PredictedAlsoTheEvent() && eventPrediction.Event.traits.Length > 1)
            {
                tagIcon2.enabled = true;
                tagIcon2.AssignSprite(eventPrediction.Event.traits[1].SpecificIcon);
            }
        }
    }

    public void OnRefreshTooltip()
    {
        // Later checks overwrite earlier ones, so for a future event mini-apocalyptic wins over
        // mortal, mortal over boss, boss over circumstantial, and circumstantial over the plain
        // nature.
        var localizedNature = eventPrediction.nature;
        if (eventPrediction.NotYetArrived &&
            localizedNature == EventNature.Lucky)
        {
            localizedNature = EventNature.Risk; // avoid 'future' tooltips
        }

        string localizedNatureString = LocalizationEngine.GetText($"event_nature_{localizedNature.ToString()}");

        if (eventPrediction.NotYetArrived && eventPrediction.PredictionType == PredictionType.Circumstantial)
        {
            localizedNatureString = LocalizationEngine.GetText("event_nature_circumstantial");
        }
        
        if (eventPrediction.NotYetArrived && eventPrediction.Boss)
        {
            localizedNatureString = LocalizationEngine.GetText("event_nature_boss");
        }
        
        if (eventPrediction.NotYetArrived && eventPrediction.Mortal)
        {
            localizedNatureString = LocalizationEngine.GetText("event_nature_mortal");
        }
        
        if (eventPrediction.NotYetArrived && eventPrediction.PredictionType == PredictionType.ApocalypticMini)
        {
            localizedNatureString = LocalizationEngine.GetText("event_nature_mini_apoc");
        }
        
        // The key chosen by SetStatus is formatted with the nature text and the number of turns
        // before arrival.
        tooltip.text = LocalizationEngine.GetText(_tooltipKey, localizedNatureString,
            eventPrediction.turnsBeforeArrival.ToString());

        if (!eventPrediction.IsPassed())
        {
            // Preventable without a good outcome is checked first, then plain preventable, and
            // unpreventable is the fallback.
            tooltip.text += eventPrediction.IsPreventableWithoutGoodOutcome()
                ? "\n" + LocalizationEngine.GetText("event_preventable_nogood_tooltip")
                : eventPrediction.IsPreventable()
                    ? "\n" + LocalizationEngine.GetText("event_preventable_tooltip")
                    : "\n" + LocalizationEngine.GetText("event_unpreventable_tooltip");

            // Computed even when the branch taken does not print it, because the hint unlock below
            // also uses it.
            int level = MaxLevelFor(eventPrediction.ScaleDef);
            if (eventPrediction.nature == EventNature.Season)
            {
                tooltip.text += "\n" + LocalizationEngine.GetText("event_level_tooltip_season");
            }
            else if (eventPrediction.Mortal)
            {
                tooltip.text += "\n" + LocalizationEngine.GetText("event_level_tooltip_mortal");
            }
            else if (eventPrediction.IsPreventable())
            {
                tooltip.text += "\n" +
                                LocalizationEngine.GetText("event_level_tooltip_danger", eventPrediction.ScaleDef.GetGemForRising().GetPrettyName(false),
                                    level.ToString());
            }
            else if (eventPrediction.PredictionType == PredictionType.ApocalypticMini)
            {
                tooltip.text += "\n" + LocalizationEngine.GetText("event_level_tooltip_mini_apoc");
            }
            else
            {
                tooltip.text += "\n" + LocalizationEngine.GetText("event_level_tooltip_threat");
            }

            if (level >= 2)
            {
                Game.I.instructionsHandler.UnlockHint(HINT_EventLevel, false);
            }
        }
    }

    public void CheckUnlockInstructions()
    {
        // Same unlock rule as in OnRefreshTooltip, but it runs on every SetStatus, so the hint can
        // unlock without any hover.
        if (Game.I.instructionsHandler.IsUnlocked(UIPrediction.HINT_EventLevel)) return;

        if (!eventPrediction.IsPassed() &&
            MaxLevelFor(eventPrediction.ScaleDef) >= 2)
        {
            Game.I.instructionsHandler.UnlockHint(UIPrediction.HINT_EventLevel, false);
        }
    }

    public static int MaxLevelFor(ScaleDefinition scaleDef)
    {
        // Each total is cut to an int before the sum: totals of 2.7 and 1.4 give 2 + 1 = 3, which
        // is converted to a strength and capped at one below MAX_THREAT_FOR_STRENGTH.
        var danger = (int) Game.I.scalesHandler.GetTotGemValue(scaleDef);
        var threat = (int) Game.I.scalesHandler.GetTotGemValue(scaleDef, asProduction: true);
        return Mathf.Min(EventDefinition.DangerToEquivalentStrength(danger + threat), Config.MAX_THREAT_FOR_STRENGTH - 1);
    }

    /// <summary>
    /// The explicit interface members forward to the MonoBehaviour's own transform and
    /// StartCoroutine.
    /// </summary>
    Transform IUIPrediction.transform => transform;

    Coroutine IUIPrediction.StartCoroutine(IEnumerator co)
    {
        return StartCoroutine(co);
    }
}
