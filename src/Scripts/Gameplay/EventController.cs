/*
 * Chooses and weighs candidate events for the turn, validates event definitions, and answers
 * queries about predictions, active events and what the player has seen.
 * CheckScaleConditionsWeight calls ComputeScaleThreat once per scale condition and turns the
 * result into a selection weight. Events rejected because their threat is too low can be added to
 * fallbackEvents, and PrintStatus later copies that list into lastFallbackEvents. The prediction,
 * active-event and flow helpers read the shared nextPredictionsList, currentActiveEventLogics and
 * saveData. The rest of the code plays the arrival animation, keeps the seen and blocked flags,
 * and writes debug logs and statistics.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine.Events;
using System.Collections;

public partial class EventController : MonoBehaviour, IClearable, ISaveable
{
	/// <summary>
	/// Collects, from every creature and then every current building, each trait whose definition
	/// is flagged as attracting or repelling. Creature traits come before building traits, a trait
	/// held by several owners appears once per owner, and the list is empty when nothing qualifies.
	/// </summary>
	public List<ParameterizedTrait> RetrieveChanceAffectingTraits() {
		List<ParameterizedTrait> traitsToCheck = new List<ParameterizedTrait>();

		List<Creature> allCreatures = Game.I.creaturesHandler.GetAllCreatures();
		for (int c = 0; c < allCreatures.Count; c++) {
			List<ParameterizedTrait> creatureTraitsToCheck = allCreatures[c].GetAllTraits();
			for (int t = 0; t < creatureTraitsToCheck.Count; t++) {
				ParameterizedTrait p = creatureTraitsToCheck[t];
				if(p.trait.IsAttractingOrRepelling) {
					traitsToCheck.Add(p);
				}
			}
		}
		
		for (int b = 0; b < Game.I.buildingsHandler.currentBuildings.Count; b++) {
			Building bl = Game.I.buildingsHandler.currentBuildings[b];
			List<ParameterizedTrait> buildingLogicTraitsToCheck = bl.GatherAllBuildingTraits();
			for (int t = 0; t < buildingLogicTraitsToCheck.Count; t++) {
				ParameterizedTrait def = buildingLogicTraitsToCheck[t];
				if(def.trait.IsAttractingOrRepelling) {
					traitsToCheck.Add(def);
				}
			}
		}

		return traitsToCheck;
    }

    /// <summary>
    /// Splits the scale's threat into a sign and a magnitude, then adds strengthMod and the last
    /// rolled delta. Unity's Mathf.Sign returns 1 for zero, so an "any" class (threat 0) gets sign
    /// +1. Example: threat -3, strengthMod 1, delta -4 gives sign -1 and magnitude 4; 4 - 4 = 0
    /// triggers the reset below, so incomingThreat is 4.
    /// </summary>
    private  void ComputeScaleThreat(ScaleDefinition scale, int strengthMod, out int scaleThreatSign, out int incomingThreat, EventPrediction predToCheck, bool isGood = false) {
        int scaleThreat = 0;
		scaleThreat = scale.eventClass.isAny? 0 : scalesHandler.ThreatWithBoss(scale, false);
		scaleThreatSign = (int)Mathf.Sign(scaleThreat);
		scaleThreat = Mathf.Abs(scaleThreat);
		
		// The clamp to [0, MAX_SCALE_VALUE] works on the magnitude only; the caller puts the sign
		// back on.
		scaleThreat += strengthMod;
		incomingThreat = Mathf.Max(0, scaleThreat + latestRolledThreatDelta);
		incomingThreat = Mathf.Clamp(incomingThreat, 0, Config.MAX_SCALE_VALUE);
		// When the roll alone would wipe out a positive threat, the delta is cleared on the shared
		// field, so later calls in the same choice also run without it.
		if(scaleThreat > 0 && incomingThreat == 0) {
			latestRolledThreatDelta = 0;
			incomingThreat = Mathf.Max(0, scaleThreat + latestRolledThreatDelta);
		}

		// In this mode the value computed above is replaced entirely, but scaleThreatSign and any
		// delta reset still take effect.
		if(GConfig.I.DangerDefinesEventStrength) {
			incomingThreat = scalesHandler.StrengthMeasuredFromDangerOrThreat(scale, predToCheck, isGood, true);
		}
    }
	
	/// <summary>
	/// Runs its checks in a fixed order: base definition constraints, presence of an EventLogic,
	/// the logic's own constraints, then a dry execution check. It stops at the first failure and
	/// returns false. The first three failures overwrite errorStr; the execution failure appends to
	/// whatever errorStr already held.
	/// </summary>
	public bool CheckConstraints(EventDefinition eDef, ref string errorStr)
    {
        // The logic is created before the base check, so it exists even when the base check fails
        // first.
        EventLogic logic = CreateEventLogicPrefab(eDef);
		
		string f;
        if (eDef.BaseConstraintsAreValid(out f) == false)
        {
			errorStr = " [WRONG BASE CONSTRAINTS (" + f + ")]";
			return false;
        }
		
		if (logic == null)
        {
			Cat.Debug.LogError(eDef.name + " does not have EVENT LOGIC!");
			errorStr = " [NO EVENT LOGIC!]";
			return false;
        }
		
		if (logic.ConstraintsAllValid(out f) == false)
		{
			errorStr = " [WRONG CONSTRAINTS (" + f + ")]";
			return false;
		}
		
		if (logic.JustCheckExecution(out f, true) == false)
        {
			errorStr += " [WRONG EXEC CHECK (" + f + ")]";
			return false;
        }

		return true;
    }

	/// <summary>
	/// Does nothing unless verbose logging is on, so the papable counters, lastPapableEvents,
	/// lastFallbackEvents and nPapableEvents are refreshed only in that mode. Entries are written
	/// in allEventDefinitions order.
	/// </summary>
	private void PrintStatus(string prependStr, Dictionary<EventDefinition, string> statusDict)
    {
		if (DConfig.I.eventControllerVerbose == false) return;
		string s = prependStr;

		for (int i = 0; i < allEventDefinitions.Count; i++)
		{
			var e = allEventDefinitions[i];
			if(statusDict.ContainsKey(e)) {
				s += statusDict[e] + "\n";
			}
		}

		// PAPABLE EVENTS
		string arrow = "";
		var count = 0;
		lastPapableEvents.Clear();
		for (int i = 0; i < allEventDefinitions.Count; i++)
		{
			var e = allEventDefinitions[i];
			// An event counts as papable when it has a status entry and a positive weight.
			// Simulated future choices bump a separate counter, so real statistics are not
			// inflated.
			if (statusDict.ContainsKey(e) && e.weight > 0)
			{
                if (!SimulatingFutureEvent) e.NPapable++;
                else e.NPapableFake++;
				count++;
				arrow += statusDict[e] + "\n";
				lastPapableEvents.Add(e);
			}
		}

		lastFallbackEvents.Clear();
		lastFallbackEvents.AddRange(fallbackEvents);
		nPapableEvents = count;

		DLog(string.Format(">> CHOICE STATUS: Papable {0} \n{1}", count, s));
	}
	
	/// <summary>
	/// Errors are logged only when mustFindIt is set. The stub event is prepared in every case, so
	/// the caller can still proceed.
	/// </summary>
	private void AbortChooseEvent(EventClass chosenClass, EventNature chosenNature, EventDefinition prevEvent = null, bool mustFindIt = false)
	{
		if(mustFindIt) {
			if(prevEvent != null) {
				Cat.Debug.LogError(string.Format("NO EVENT AFTER {0} [{1} ]", prevEvent.name, chosenNature));
            } else {
				Cat.Debug.LogError(string.Format("NO EVENT AT {0} [{1} ]", chosenClass.name, chosenNature));
            }
        }
        PrepareStubEvent(chosenClass, chosenNature);

		if(DConfig.I.eventVerboseChoiceStatus) {
			PrintStatus("", statusDict);
        }
	}

	/// <summary>
	/// Mutates and returns the single shared stubEvent, so every caller gets the same instance, and
	/// a later call changes what earlier callers hold. Only the first class and the first scale
	/// condition are overwritten.
	/// </summary>
	private EventDefinition PrepareStubEvent(EventClass chosenClass, EventNature nature)
    {
		stubEvent.classes[0] = chosenClass;
		stubEvent.Nature = nature;
		// The scale is copied only when the class has one and the stub has a condition slot to put
		// it in.
		if (chosenClass.scale != null && stubEvent.scaleConditions.HasElements()) stubEvent.scaleConditions[0].scale = chosenClass.scale;
		return stubEvent;
	}

	/// <summary>
	/// Looks up a fallback definition by name. "Any" events use the _ANY name, and others use their
	/// main condition's scale name; the result is whatever FindEventByName returns for that name.
	/// </summary>
	private EventDefinition PrepareFallbackEvent1(EventDefinition incomingEvent) {
        if(incomingEvent.GetMainClass().isAny) {
            return FindEventByName("CSS_Fallback_ANY");
		} else {
            return FindEventByName("CSS_Fallback_" + incomingEvent.MainCondition.scale.name);
        }
    }

    private EventDefinition PrepareFallbackEvent2(EventDefinition incomingEvent) {
		if(incomingEvent.GetMainClass().isAny) {
			return FindEventByName("CSS_Fallback2_ANY");
		} else {
            return FindEventByName("CSS_Fallback2_" + incomingEvent.MainCondition.scale.name);
        }
    }

	/// <summary>
	/// Returns false, with a reason in error, when the predicted threat falls outside any scale
	/// condition's range. Otherwise it returns true and sets w to the largest weight among the
	/// conditions. Debug filters and the chaotic-events elder trait short-circuit to w = 1. The
	/// exception is a lucky boss prediction outside period 6, which goes through the normal range
	/// checks.
	/// </summary>
	private bool CheckScaleConditionsWeight(EventPrediction pred, EventDefinition _e, int strengthMod, ref float w, ref string error, EventNature nature) {

		if (TConfig.I.ignoreScaleConstraints || EventChoiceFilters.ignoreThreatRanges)
        {
			w = 1;
            return true;
        }
		if(Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChaoticEvents)) {
			if (incomingPrediction != null && incomingPrediction.Boss && nature == EventNature.Lucky) 
			{
				var curSeason = YearController.I.SeasonSequence.PeriodAt(Game.CurrentDay);
				if (Array.IndexOf(YearController.I.SeasonSequence.Periods, curSeason) != 6) //6 -> won't get point 0 for numb -> top lab event
                {
					w = 1; //Da lasciare in questo modo per non dare razzate strane
					return true;
				}
            }
            else
            {
				w = 1; //Da lasciare in questo modo per non dare razzate strane
				return true;
            }

        }


		// "Any"-class events that are minor or have no scale conditions are accepted at full
		// weight without any threat check.
		if (_e.GetMainClass().isAny)
		{
			if (_e.Nature == EventNature.Minor || _e.scaleConditions.HasElements() == false)
			{
				w = 1;
				return true;
			}
		}

		w = 0f;
		int _maxMinVal = 0;
		for (int s_i = 0; s_i < _e.scaleConditions.Count; s_i++)
		{
			var scaleCond = _e.scaleConditions[s_i];
			float localW = 0;

            Cat.Debug.Assert(scaleCond.scale != null, "Event " + _e.name + " has a NULL scale condition!");
            // A null scale zeroes w and records an error but does not reject the event. Later
            // conditions can still raise w, and the method can still return true.
            if (scaleCond.scale == null) {
				w = 0;
				error = "NULL SCALE";
				continue;
			}

			ScaleDefinition effectScale = scaleCond.scale;
			// Conditions on an "any" scale are measured against the prediction's own scale.
			if(scaleCond.scale.eventClass.isAny) {
				effectScale = pred.ScaleDef;
            }

			// Only the first condition receives the strength modifier, so it is not added twice
			// across conditions.
			int strModToUse = (s_i == 0)? strengthMod : 0;
			ComputeScaleThreat(effectScale, strModToUse, out int scaleThreatSign, out int incomingThreat, pred, _e.IsLucky());

			int incomingThreatSigned = incomingThreat * scaleThreatSign;
			// For non-mortal predictions the signed strength is capped one below
			// MAX_THREAT_FOR_STRENGTH, keeping it out of the top band.
			if(incomingPrediction != null && !incomingPrediction.Mortal) {
				incomingThreatSigned = Mathf.Min(incomingThreatSigned, Config.MAX_THREAT_FOR_STRENGTH - 1);
			}

			// WARNING:
			// Code to force strength as debug
			if(forcedStrength > 0) incomingThreatSigned = forcedStrength;

			// While a reroll bonus is being rolled, the strength is treated as 0, so only ranges
			// containing 0 pass.
			if(Game.I.isRollingRerollBonus) incomingThreatSigned = 0;

			var min = scaleCond.MinThreat;
			var max = scaleCond.MaxThreat;
			if (incomingThreatSigned < min || incomingThreatSigned > max)
			{
				w = 0;
				
				// negThreat is true when the value lies beyond the bound on its own side of zero
				// and that bound has the same sign. Example: strength 5 with range 1..3 gives
				// negThreat true, so it is reported as TOO LOW. Strength -2 with range 1..3 is
				// below min, but the signs of -2 and 1 differ, so it is reported as TOO HIGH.
				bool negThreat = incomingThreatSigned >= 0? (incomingThreatSigned > max) : (incomingThreatSigned < min);
				negThreat &= Mathf.Sign(incomingThreatSigned) == Mathf.Sign(incomingThreatSigned >= 0? max : min);
				if(negThreat) {
					error = string.Format("THREAT RANGE - TOO LOW (strength {0} event range {1} - {2})", incomingThreatSigned, min, max);
                } else {
					error = string.Format("THREAT RANGE - TOO HIGH (strength {0} event range {1} - {2})", incomingThreatSigned, min, max);
                }

				// Only TOO LOW rejections are kept as fallback candidates, and only when
				// RevertToLowerScaleThreats is enabled. Either way the event is rejected.
				if(GConfig.I.RevertToLowerScaleThreats & negThreat) {
					fallbackEvents.Add(_e);
					return false;
                } else {
					return false;
                }
			}

			// The weight uses the unsigned incomingThreat, not the capped or forced signed value
			// used for the range test.
			int curLevel = incomingThreat;
			int lowerLevel = curLevel - Mathf.Abs(scaleCond.ActualMinValue);
			lowerLevel = Mathf.Clamp(lowerLevel, 0, 3);

			// The weight falls by 0.8/3 for each level above the condition's minimum, up to three
			// levels: 1.0, 0.733, 0.467, 0.2. Example: threat 5 and ActualMinValue 3 give
			// lowerLevel 2 and localW of about 0.467. It never reaches 0, so the > 0 test always
			// passes.
			var wChange = 1f - (lowerLevel * 1f / 3f) * 0.8f;
			if (wChange > 0) localW = wChange;

			w = Mathf.Max(w, localW);
			if (scaleCond.anyThreat) w = 1f;
			_maxMinVal = Mathf.Max(_maxMinVal, Mathf.Abs(scaleCond.minValue));
		}

		w = Mathf.Max(w, 0);
		// base w will be in (0, 1.0)
		// because of the scale condition min value, the more the scale is developed, the lower the w (e.g. Mercury Death w = 0.0001*1 + the normal one)
		float j = 0.0001f * _maxMinVal;
		// Adds a tiny floor proportional to the largest |minValue|. This is far below any normal
		// weight, so it only matters when every condition left w at 0.
		w = Mathf.Max(w, j);

		return true;
	}
	
	/// <summary>
	/// Scans from today up to the last turn for the first day whose target flow differs from the
	/// current flow-only value. Returns 0 when no such day is found.
	/// </summary>
	public int DayAtNextFlowChange(ScaleDefinition scale) {
		for (int i = Game.CurrentDay; i < YearController.TotalTurns; i++) {
			if(DiffToTargetFlow(scale, i) != 0) {
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// A lucky prediction of the class is what counts as a predicted flow here; any other nature is
	/// ignored.
	/// </summary>
	public bool HasPredictedFlow(EventClass eventClass)
	{
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction iPr = nextPredictionsList[i];
			if(iPr.eventClass == eventClass && iPr.nature == EventNature.Lucky) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A flow event is needed only when none is already predicted for the class and today's target
	/// differs from the current flow value.
	/// </summary>
	public bool NeedsFlowEvent(EventClass eventClass) {
		if (HasPredictedFlow(eventClass)) return false;
		var valNow = DiffToTargetFlow(eventClass.scale);
		return valNow != 0;
    }

	/// <summary>
	/// Positive when the target is above the current flow-only value. The default forcedDay of -1
	/// is passed through to GetScaleTargetValue unchanged.
	/// </summary>
	public int DiffToTargetFlow(ScaleDefinition scaleDef, int forcedDay = -1) {
		int target = scalesHandler.GetScaleTargetValue(scaleDef, forcedDay);
		int now = scalesHandler.GetFlowOnlyValue(scaleDef);
		return (target - now);
	}

	/// <summary>
	/// Checks run in order: debug override, then fixed-nature classes, then a missing scale
	/// (logged), then weather cooldown. Every path past the fixed-class check returns Risk.
	/// </summary>
	public EventNature ChooseRndPredictionEventNature(EventClass eventClass)
	{
		if (useForcedEventNature)
		{
			return forcedEventNature;
		}

		if (eventClass.isFixed)
		{
			return eventClass.Nature;
		}

		if (!scalesHandler.GameplayScales.Contains(eventClass.scale))
		{
			Cat.Debug.LogError("Checking for scale " + eventClass.scale.name + " in the scales handler but it is not there!");
			return EventNature.Risk;
		}

		// The Game.I check lets this run before the game singleton exists, skipping the cooldown
		// test in that case.
		if (Game.I != null && IsInWeatherCooldown())
		{
			DLog("EventNature - weather too soon, forcing Risk instead");
			return EventNature.Risk;
		}

		EventNature nature = EventNature.Risk;
		DLog($"EventNature - randomly selected {nature}");
		return nature;
	}

	/// <summary>
	/// The cooldown holds while any weather prediction is queued or a weather event logic is still
	/// running.
	/// </summary>
	private bool IsInWeatherCooldown() {
		// check if there are any events of weather currently predicted
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction pred = nextPredictionsList[i];
			if (pred.IsWeather()) {
				return true;
			}
		}
		// check if there are any weather events currently present.
		if (currentWeatherEventLogic != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Forced events count as predictions, but nothing counts when events are disabled globally.
	/// </summary>
	public bool HasSomePredictions()
	{
		if (GConfig.I.EnabledEvents == false) return false;
		return nextPredictionsList.Count > 0 || HasSomeForcedEvent;
	}

	public bool HasSomePredictionsOfClass(EventClass eventClass) {
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction iPr = nextPredictionsList[i];
			if(iPr.eventClass == eventClass) {
				return true;
            }
        }
		return false;
    }

	public bool HasPreparedEvent()
	{
		if (GConfig.I.EnabledEvents == false) return false;
		return _hasPreparedEvent;
	}

	public bool TheOracleHasAppeared {
        get { return _theOracleHasAppeared; }
    }

	public bool WeCanShowPredictions() {
		return true;
    }

	/// <summary>
	/// Only continuous active logics are searched; one-shot logics with the trait are ignored.
	/// </summary>
	public bool TraitIsInActiveContinuousEvents(EventTrait eventTrait) {
		for(int i=0; i<currentActiveEventLogics.Count; i++) {
			var el = currentActiveEventLogics[i];
			if (!el.Continuous) continue;
			if(el.GetEventDefinition().HasTrait(eventTrait)) return true;
		}
		return false;
    }

	public bool IsInActiveEvents(EventDefinition e) {
		for(int i=0; i<currentActiveEventLogics.Count; i++) {
			if(currentActiveEventLogics[i].GetEventDefinition() == e) {
				return true;
            }
        }
		return false;
	}

	public bool IsInActiveEvents(EventLogic el) {
		for(int i=0; i<currentActiveEventLogics.Count; i++) {
			if(currentActiveEventLogics[i] == el) {
				return true;
            }
        }
		return false;
	}


	/// <summary>
	/// Example: turnsBeforeVisionsStart 3 and offset 1 give true from day 4 onward.
	/// </summary>
	public bool PredictionsAreEnabled(int offset = 0)
	{
		return Game.CurrentDay >= GConfig.I.turnsBeforeVisionsStart + offset;
	}

	public bool AnEventHasBeenSeen() {
		return _anEventHasBeenSeen;
	}

	/// <summary>
	/// True as soon as any scale's entry is set to true; keys stored as false do not count.
	/// </summary>
	public bool AnEventTriggeredByScalesHasBeenSeen() {
		foreach (int scaleId in _anEventTriggeredByScaleHasBeenSeen.Keys) {
			if (_anEventTriggeredByScaleHasBeenSeen[scaleId]) {
				return true;
			}
		}
		return false;
	}

	public bool AnEventTriggeredByScalesHasBeenSeen(ScaleDefinition scale) {
		if (!_anEventTriggeredByScaleHasBeenSeen.ContainsKey(scale.ID)) return false;
		return _anEventTriggeredByScaleHasBeenSeen[scale.ID];
	}

	/// <summary>
	/// Flags are stored by class ID and are skipped silently when the array has not been created.
	/// </summary>
	public void SetEventOfClassSeen(EventClass ec) {
		if (_eventOfClassWitnessed != null) {
			_eventOfClassWitnessed[ec.ID] = true;
		}
	}

	public bool AnEventOfClassHasBeenSeen(EventClass ec) {
		return _eventOfClassWitnessed[ec.ID];
	}

	/// <summary>
	/// The list acts as a set of severity values; duplicates are not added.
	/// </summary>
	public void SetEventOfSeveritySeen(EventSeverity es) {
		if (_eventOfSeverityWitnessed != null && !_eventOfSeverityWitnessed.Contains((int)es)) {
			_eventOfSeverityWitnessed.Add((int)es);
		}
	}

	public bool AnEventOfSeverityHasBeenSeen(EventSeverity es) {
		if (GConfig.I.EnabledEvents == false) return false;
		return _eventOfSeverityWitnessed.Contains((int)es);
	}

	public void BlockEventTrait(EventTrait trait) {
		blockedEventTraits[trait.ID] = true;
	}

	/// <summary>
	/// Tests only whether the key exists, not the stored value.
	/// </summary>
	public bool HasBlockedTrait(EventTrait trait) {
		return blockedEventTraits.ContainsKey(trait.ID);
	}

	public void IncreaseClassHotness(EventClass ec, int nTurns) {
		eventClassChooser.IncreaseChanceHotness(ec, nTurns);
	}

	public void LogTestingError(EventDefinition def, string s) {
		string str = def.name + ": " + s;
		testingString += "\n" + str;
		Cat.Debug.LogError(str);
	}

	/// <summary>
	/// Writes the accumulated choice log and choice status to a timestamped file in event_logs
	/// beside the Assets folder. File.CreateText does not create directories, so that folder must
	/// already exist.
	/// </summary>
	public void SaveEventStatusToFile() {
		string path = $"{Application.dataPath}/../event_logs/events_{System.DateTime.Now:dd-MM-yyyy_HH-mm-ss}.txt";
		using (StreamWriter writer = System.IO.File.CreateText(path)) {
			writer.Write(CompleteChoices);
			writer.Write("\n\n" + CompleteChoiceStatus);
		}
		Cat.Debug.LogError("Written event log to " + path);
	}

	/// <summary>
	/// Coroutine that shows the arrival panel for today's event and waits until it is closed. When
	/// FasterEventsAfterFirstTime is set, events already seen this game skip the panel entirely.
	/// </summary>
	public IEnumerator AnimateArrivedEventUICO()
	{
		EventDefinition eDef = GetTodayEvent();
		if (eDef == null) yield break;

        DLog("Event arrival UI for event: " + eDef.name);
        if (!FasterEventsAfterFirstTime || !eDef.IsSeenThisGame()) {
            arrivedEventGUI.SetActive(true);

            // The details component is looked up once and cached for later arrivals.
            if (_arrivedEventDetails.isNull) {
                _arrivedEventDetails.Set(arrivedEventGUI.GetComponentInChildren<UIArrivedEventDetails>());
            }
            _arrivedEventDetails.reference.SetEventPrediction(justPassedPrediction);

            EventSeverity severity = eDef.Severity;
            // Minor events get a 172-unit tall panel and every other severity 316.
            _arrivedEventDetails.reference.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, severity == EventSeverity.minor ? 172 : 316);

            arrivedEventGUI.SetEvent(eDef, latestArrivedEventLogic);
            // Strong and apocalyptic events play the long animation; the other listed severities
            // share the short one and differ only in sound. A severity not listed here plays
            // nothing before input focus moves.
            switch (severity) {
                case EventSeverity.strong:
                case EventSeverity.apocalyptic:
                    Game.I.audioController.Play("event_arrived_bad", 0f, 0f, false, false, 1f, false, SfxType.Jingle);
                    yield return arrivedEventGUI.AnimateRoutineStrong();
                    break;

                case EventSeverity.simple:
                    Game.I.audioController.Play("event_arrived_bad", 0f, 0f, false, false, 1f, false, SfxType.Jingle);
                    yield return arrivedEventGUI.AnimateRoutineEasy();
                    break;

                case EventSeverity.good:
                    Game.I.audioController.Play("success1", 0f, 0f, false, false, 1f, false, SfxType.Jingle);
                    yield return arrivedEventGUI.AnimateRoutineEasy();
                    break;

                case EventSeverity.minor:
                    Game.I.audioController.Play("success4", 0f, 0f, false, false, 1f, false, SfxType.Jingle);
                    yield return arrivedEventGUI.AnimateRoutineEasy();
                    break;

            }

            // Focus is given to the panel's input group after the animation, so input is not taken
            // mid-animation.
            StaticInput.ForceInGameStartFocusOn(_arrivedEventDetails.reference.GetComponentInParent<InputFocusGroupNonGeneric>());

            while (arrivedEventGUI.IsShown()) {
                yield return null;
            }
        }
	}

    public void PrintActiveEvents()
    {
        string str = "EventController: Current active events:";
        int i = 0;
        for (int j = 0; j < currentActiveEventLogics.Count; j++)
        {
            EventLogic el = currentActiveEventLogics[j];
            str += $"\n{i} {el.name}";
            i++;
        }
        DLog(str);
    }

    public void PrintPastPredictions()
    {
        string str = "EventController: Past predictions:";
        int i = 0;
        for (int j = 0; j < pastPredictionsList.Count; j++)
        {
            EventPrediction pred = pastPredictionsList[j];
            str += $"\n({i})  {pred.DayOfArrival}: {pred.GetAvailableName()}";
            i++;
        }
        DLog(str);
    }

    private void DLog(string s)
    {
        if (DConfig.I.eventControllerVerbose)
        {
            Cat.Debug.Log("[EventController] " + s);
        }
    }

	public string GetPastEventsListString() {
		string s = "Appeared events:";
		for(int i=0; i<pastEventsList.Count; i++) {
			var eDef = pastEventsList[i];
			if(eDef == null) {
				Cat.Debug.LogError("Loaded with NULL event?");
				continue;
			}
			s += "\n " + eDef.name + " (" + eDef.GetMainClass().name + ")";
		}
		return s;
	}

    public List<EventDefinition> GetPastEvents()
    {
        return pastEventsList;
    }

    /// <summary>
    /// Only acts when SAVE_EVENTS_LOG is set. It opens the writer under
    /// Application.dataPath/event_logs, not the parent folder that SaveEventStatusToFile uses, and
    /// resets both buffers. EndLogging writes and closes this writer.
    /// </summary>
    private void StartLogging()
    {
		if(SAVE_EVENTS_LOG) {
			file = System.IO.File.CreateText($"{Application.dataPath}/event_logs/events_{System.DateTime.Now:dd-MM-yyyy_HH-mm-ss}.txt");
			file_string_total = "";
			file_string_daily_events = "";
		}
    }

    private void EndLogging()
    {
		// The daily buffer is written before the total buffer, then the writer is closed.
		if(SAVE_EVENTS_LOG && file != null) {
			file.Write(file_string_daily_events);
			file.Write(file_string_total);
			file.Close();
		}
    }

    public bool LatestPredictionHasSuccessfullyArrived()
    {
        if(justPassedPrediction == null) return false;
        return justPassedPrediction.WasFulfilled();
    }

	/// <summary>
	/// Sequential debug events stay pending while the index is still below the array length.
	/// </summary>
	public bool HasSomeForcedEvent => HasSomeForcedDebugEvents() ||
		forcedNextEvent != null || Config.TEST_ALL_EVENTS;
	public bool HasSomeForcedDebugEvents() =>
		forcedDebugEvents != null && forcedDebugEvents.Length > forcedDebugEventSequentialIndex;

	public bool HasSomeForcedPrediction => forcedNextPrediction != null || nextForcedDebugPrediction != null;

    /// <summary>
    /// Reads and writes straight through to saveData, so changes are saved with it.
    /// </summary>
    public System.Collections.Generic.List<ExclusiveTagPair> exclusiveTagsList {
        get { return saveData.exclusiveTagsList; }
        set { saveData.exclusiveTagsList = value; }
    }

    /// <summary>
    /// Finds a non-minor prediction of the scale arriving within daysDelta. Preventability is
    /// checked only when both checkPreventability and SCALES_SLEEP_ON_UNPREVENTABLE are set.
    /// Today's instance is rejected unless skipTodayInstance is true, in which case it is accepted
    /// too.
    /// </summary>
    public bool IsPredArrivingSoon(ScaleDefinition scaleDef, int daysDelta = 0, bool checkPreventability = false, bool skipTodayInstance = false)
    {
		List<EventPrediction> nextPredictionsList = this.nextPredictionsList;
		if (nextPredictionsList.IsEmpty()) return false;

		EventPrediction predToChoose = null;
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction iPred = nextPredictionsList[i];
			if (iPred.ScaleDef.ID == scaleDef.ID && !iPred.IsMinor && iPred.IsArrivingSoon(daysDelta))
			{
                if (!checkPreventability || SCALES_SLEEP_ON_UNPREVENTABLE == false || iPred.IsPreventable())
                {
                    if(skipTodayInstance || (!iPred.IsTodayInstance())) {
                        predToChoose = iPred;
                        break;
                    }
                }
			}
		}

		if (predToChoose != null) return true;
        return false;
    }

    /// <summary>
    /// During the apocalypse the modifier is always 1. Otherwise the incoming prediction for this
    /// scale wins if its modifier is positive and it has not passed, or if fixUseBossValue is set.
    /// Failing that, the first queued prediction of the scale arriving soon with a positive
    /// modifier is used; if none, the result is 0.
    /// </summary>
    public int NextStrengthMod(ScaleDefinition scaleDef, bool fixUseBossValue = false) {
        if (apocalypseController.Arrived) return 1;

        if (incomingPrediction != null && incomingPrediction.ScaleDef == scaleDef && incomingPrediction.saveData.StrengthMod > 0) {
			if(fixUseBossValue || !incomingPrediction.IsPassed()) {
				return incomingPrediction.saveData.StrengthMod;
			}
        }

        List<EventPrediction> nextPredictionsList = this.nextPredictionsList;
		if (nextPredictionsList.IsEmpty()) return 0;

		// While a turn is being passed, the arrival window shifts by one day.
		int delta = Game.I.IsAnyPassTurnTime() ? -1 : 0;
		EventPrediction predToChoose = null;
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction iPred = nextPredictionsList[i];
			if (iPred.ScaleDef == scaleDef && iPred.IsArrivingSoon(delta) && iPred.saveData.StrengthMod > 0) {
				predToChoose = iPred;
				break;
            }
        }
		if (predToChoose != null) return predToChoose.saveData.StrengthMod;
        return 0;
    }

	/// <summary>
	/// Returns the uncompleted prediction of the scale with the earliest predicted arrival turn, or
	/// null if there is none. On a tie the earlier list entry is kept, because the comparison is
	/// strict.
	/// </summary>
	public EventPrediction NextPredictionOfScale(ScaleDefinition scaleDef) {
        List<EventPrediction> nextPredictionsList = this.nextPredictionsList;

		EventPrediction ret = null;
		int nextArrivingTurn = int.MaxValue;
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction iPred = nextPredictionsList[i];
			if (iPred.ScaleDef == scaleDef && !iPred.Completed && iPred.PredictedArrivalTurn < nextArrivingTurn) {
				ret = iPred;
				nextArrivingTurn = iPred.PredictedArrivalTurn;
            }
        }

		return ret;
    }

    /// <summary>
    /// Does nothing unless exclusive chains are enabled and the event has an exclusive path. Hidden
    /// tags are recorded once. Revealing a tag removes it from the hidden list and adds it once to
    /// the visible list.
    /// </summary>
    public void AddExclusiveBranching(EventDefinition eDef, bool hidden) {
        if (!GConfig.I.EnableExclusiveChains) return;
        if (!eDef.HasExclusivePath) return;

        if (hidden) {
            if (!saveData.hiddenExclTagsList.Contains(eDef.chainExclusiveTags)) {
                saveData.hiddenExclTagsList.Add(eDef.chainExclusiveTags);
            }
        } else {
            if (saveData.hiddenExclTagsList.Contains(eDef.chainExclusiveTags)) {
                saveData.hiddenExclTagsList.Remove(eDef.chainExclusiveTags);
            }
            if (!exclusiveTagsList.Contains(eDef.chainExclusiveTags)) {
                exclusiveTagsList.Add(eDef.chainExclusiveTags);
            }
        }
    }

    /// <summary>
    /// Lazily yields every definition on the same path root but a different branch, which is what
    /// the chosen branch excludes. It yields nothing when the event has no exclusive path.
    /// </summary>
    public IEnumerable<EventDefinition> GetExcludedEventsAfter(EventDefinition fromEvent) {
        if (fromEvent.HasExclusivePath) {
            string exclusiveTagRoot = fromEvent.PathRoot;
            List<EventDefinition> defs = GetAllEventDefinitions();
            for (int iEv = 0; iEv < defs.Count; iEv++) {
                EventDefinition def = defs[iEv];
                if (def.PathRoot == exclusiveTagRoot && def.PathBranch != fromEvent.PathBranch) {
                    yield return def;
                }
            }
        }
    }

		/// <summary>
		/// Fills the counts into the statistics object and logs a text report. The per-day and
		/// percentage figures are read back from that object, not computed here.
		/// </summary>
		public EventStatistics ComputeStatistics()
		{
			var en = new EventStatistics();

			var allDefs = GetAllEventDefinitions();
			var pastDefs = pastEventsList;

			int totalDefinitions = allDefs.Count;
			int totalPastEvents = pastDefs.Count;
			int distinctPastEvents = pastDefs.Distinct().Count();
			int totalDaysPassed = Game.CurrentDay;
			
			en.totalAvailableEvents = totalDefinitions;
			en.totalEventsAppeared = totalPastEvents;
			en.totalDistinctEventsAppeared = distinctPastEvents;
			en.totalDaysPassed = totalDaysPassed;

			var report = "";

			report += "STATISTICS:\n";
			report += string.Format("Total events found: {0}\n", totalPastEvents);
			report += string.Format("Total days passed: {0}\n", totalDaysPassed);
			report += string.Format("Events per day: {0}\n", en.numEventsPerDay);
			report += string.Format("Distinct events found: {0} ({1:0}%)\n", distinctPastEvents + "/" + totalDefinitions, en.totEventsFoundPercent * 100);

			report += "\nALL EVENTS: \n";
			report += PrintStats(allDefs);
			report += "\nAPPEARED EVENTS: \n";
			report += PrintStats(pastDefs);
			report += "\nAPPEARED DISTINCT EVENTS: \n";
			report += PrintStats(pastDefs.Distinct().ToList());

			report += "\nAppeared events list: \n";
			report += pastDefs.ToJoinedString();

			Cat.Debug.Log(report);

			return en;
		}

		/// <summary>
		/// For each tag, shows how many definitions list it as a previous tag and how many as a
		/// current tag. For example, "02 -&gt; 01: X" means two events follow X and one sets it.
		/// The order of lines follows HashSet enumeration, which is not sorted.
		/// </summary>
		public string PrintChainStats()
		{
			var allDefs = GetAllEventDefinitions();
			var prevDict = new Dictionary<string, int>();
			var currDict = new Dictionary<string, int>();
			var tagsHashSet = new HashSet<string>();
			for(int i = 0; i < allDefs.Count; i++) {
				var def = allDefs[i];
				if (def == null) continue;
				for(int j = 0; j < def.PrevTags.Length; j++) {
					var tag = def.PrevTags[j];
					if (!prevDict.ContainsKey(tag)) prevDict[tag] = 0;
					prevDict[tag]++;
					tagsHashSet.Add(tag);
				}
				for(int j = 0; j < def.CurrentTags.Length; j++) {
					var tag = def.CurrentTags[j];
                    if (!currDict.ContainsKey(tag)) currDict[tag] = 0;
                    currDict[tag]++;
                    tagsHashSet.Add(tag);
                }
			}

			string r = "";
			foreach (var tag in tagsHashSet) {
				r += $"\n{(prevDict.ContainsKey(tag)? prevDict[tag] : 0):D2} -> {(currDict.ContainsKey(tag)? currDict[tag] : 0):D2}: {tag}";
			}
			
			return r;
		}

}
