/*
 * Manages event logic objects through their whole lifecycle. Events are chosen for predictions,
 * with chained predictions going through ChooseNextEvent and the rest through
 * ChooseNewEventsForPrediction, both of which call ChooseNewEvents. A logic is cloned from its
 * definition's prefab, checked by PrepareEvent, and started by StartExecutionEventCO, which does
 * the bookkeeping and then hands off to StartEventLogicCO. Continuous logics are animated each
 * turn, and StopEventLogicCO tears a logic down. The shared state is currentActiveEventLogics, the
 * minor, weather and season slots, incomingEventLogic and latestArrivedEventLogic, the active and
 * past prediction lists, and additionalEventDefData, which holds per-definition save records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;

public partial class EventController : MonoBehaviour, IClearable, ISaveable
{
	/// <summary>
	/// Runs the event with no animation and puts it in the season slot, without creating any
	/// prediction for it.
	/// </summary>
	public void ForceSeasonEventWIthoutPrediction(EventDefinition ev, int day)
	{
		EventLogic el = ForceEventExecution(ev, animated: false);
		currentSeasonEventLogic = el;
		// The Contains check keeps the same logic from appearing twice in the active list.
		if (!currentActiveEventLogics.Contains(el))
		{
			currentActiveEventLogics.Add(el);
		}
	}

	/// <summary>
	/// Like the no-prediction variant, but also builds a Destiny prediction with zero turns. It
	/// registers the prediction as active, shows it in the UI list, marks it fulfilled on the given
	/// day and links it to the new logic.
	/// </summary>
	public void ForceSeasonEventWithPrediction(EventDefinition ev, int day)
	{
		EventLogic el = ForceEventExecution(ev, animated: false);
		currentSeasonEventLogic = el;
		EventPrediction pred = new EventPrediction(0, ev, PredictionType.Destiny);
		pred.InitDestiny();
		pred.DefineDestiny();
		AddToActivePredictions(pred);
		IUIPrediction iuiPrediction = Game.I.uiPredictionList.ForceInsertNewEventPrediction(pred);
		pred.SetFulfilled();
		pred.dayOfArrival = day;
		pred.AssignLogic(el);
		if (!currentActiveEventLogics.Contains(el))
		{
			currentActiveEventLogics.Add(el);
		}
		// The UI insert can return null, so the reveal is forced only when a UI element exists.
		if (iuiPrediction != null)
		{
			iuiPrediction.ForceHasRevealed();
		}
	}

	/// <summary>
	/// Links the optional prediction to whatever PrepareEvent returned, which may be null, and runs
	/// the execution only if a logic was produced.
	/// </summary>
	public IEnumerator ForceEventExecutionCO(EventDefinition e, bool animated = true, EventPrediction pred = null)
	{
		EventLogic el = PrepareEvent(e);
		if (pred != null)
		{
			pred.AssignLogic(el);
		}
		// Unity's bool conversion is false for a null or destroyed object, so a failed preparation
		// skips execution.
		if ((bool)el)
		{
			yield return StartExecutionEventCO(el, animated);
		}
	}

	/// <summary>
	/// Applies three gates in order: definition constraints, prefab instantiation, then the logic's
	/// own PrepareAndCheckExecution. Each failure logs the reason and returns null. errorStr
	/// carries the constraint message first and is then reused as the out message.
	/// </summary>
	public EventLogic PrepareEvent(EventDefinition e)
	{
		string errorStr = "";
		if (!CheckConstraints(e, ref errorStr))
		{
			LogTestingError(e, "Constraints invalid:\n " + errorStr);
			return null;
		}
		EventLogic eventLogic = InstantiateEventLogicForDefinition(e);
		if (!eventLogic)
		{
			LogTestingError(e, "NO EVENT LOGIC");
			return null;
		}
		if (eventLogic.PrepareAndCheckExecution(out errorStr, false))
		{
			eventLogic.PrepareAnimation();
			DLog("Prepared event: " + e.name);
			return eventLogic;
		}
		LogTestingError(e, "Cannot prepare execution:\n " + errorStr);
		return null;
	}

	/// <summary>
	/// The prediction is created in every case, but it is only inserted into the prediction system
	/// when addPredictionToo is set.
	/// </summary>
	public IEnumerator AddAndForceEventCO(EventDefinition eDef, bool addPredictionToo = false, bool withAnim = true, PredictionType predType = PredictionType.Risk)
	{
		EventPrediction pred = new EventPrediction(0, eDef, predType);
		if (addPredictionToo)
		{
			pred.InitDestiny();
			pred.DefineDestiny();
			Game.I.eventController.ForceInsertNewEventPrediction(pred, overrideExisting: true);
		}
		// The animated path calls StartEventLogicCO directly and so bypasses
		// StartExecutionEventCO. This skips the encounter marking and the weather and season slot
		// handling. The non-animated path goes through that full bookkeeping instead.
		if (withAnim)
		{
			EventLogic el = PrepareEvent(eDef);
			if ((bool)el)
			{
				pred.AssignLogic(el);
				if (withAnim)
				{
					yield return StartEventLogicCO(el);
				}
			}
		}
		else
		{
			yield return ForceEventExecutionCO(eDef, animated: false, pred);
		}
	}

	/// <summary>
	/// Executes the logic held in incomingEventLogic, if one has been prepared, with debug dumps of
	/// past predictions before and active events after.
	/// </summary>
	public IEnumerator StartEventExecutionCO()
	{
		PrintPastPredictions();
		if (HasPreparedEvent())
		{
			yield return StartExecutionEventCO(incomingEventLogic);
		}
		PrintActiveEvents();
	}

	public IEnumerator StartExecutionEventCO(EventLogic el, bool performAnimation = true)
	{
		// The just-passed prediction is linked even when el is null, before the null check below.
		if (justPassedPrediction != null)
		{
			justPassedPrediction.AssignLogic(el);
		}
		if (el == null)
		{
			global::Cat.Debug.LogError("Trying to perform the execution of a NULL event logic. Skip this.");
		}
		else
		{
			// Resets the static accumulator so that values from the previous event do not carry
			// into this one.
			EventEffect.TotActionValue = 0f;
			DLog("Executing event " + el.name);
			EventDefinition eventDefinition = el.GetEventDefinition();
			// TryAdd creates the save record for this ID only if it is missing. The record is then
			// marked cold and flagged as having arrived once.
			additionalEventDefData.TryAdd(eventDefinition.ID, new EventDefinition.SaveData());
			additionalEventDefData[eventDefinition.ID].SetCold();
			eventDefinition.SetEncountered();
			additionalEventDefData[eventDefinition.ID].arrivedOnce = 1;
			EventDefinition eventDefinition2 = eventDefinition;
			foreach (EventDefinition allEventDefinition in allEventDefinitions)
			{
				// Related definitions are also marked cold: ones sharing a nonzero merge ID, ones
				// merged into this one, and the one this is merged into. For example, if
				// A.mergedWithEventID equals B.ID, running A cools B and running B cools A. A
				// merge ID of 0 means no group.
				if (allEventDefinition.ID == eventDefinition2.ID || (allEventDefinition.mergedWithEventID == eventDefinition2.mergedWithEventID && allEventDefinition.mergedWithEventID != 0) || allEventDefinition.mergedWithEventID == eventDefinition2.ID || eventDefinition2.mergedWithEventID == allEventDefinition.ID)
				{
					additionalEventDefData.TryAdd(allEventDefinition.ID, new EventDefinition.SaveData());
					additionalEventDefData[allEventDefinition.ID].SetCold();
				}
			}
			// Debug switch that throws on purpose to exercise exception handling around event
			// execution.
			if (DConfig.I.testForcedEventException)
			{
				throw new Exception("TEST EVENT EXCEPTION");
			}
			// The minor slot is simply overwritten. Weather and season below first stop any
			// current holder and pause one second, so at most one of each is tracked.
			if (eventDefinition.IsMinor)
			{
				currentMinorEventLogic = el;
			}
			if (eventDefinition.IsWeather())
			{
				if ((bool)currentWeatherEventLogic)
				{
					yield return StopEventLogicCO(currentWeatherEventLogic);
					yield return new WaitForSeconds(1f);
				}
				currentWeatherEventLogic = el;
			}
			if (eventDefinition.IsSeason())
			{
				if ((bool)currentSeasonEventLogic)
				{
					yield return StopEventLogicCO(currentSeasonEventLogic);
					yield return new WaitForSeconds(1f);
				}
				currentSeasonEventLogic = el;
			}
			// The prediction list phase is unhidden before the appearance animation plays.
			Game.I.uiPredictionList.SetPhaseHidden(forceHidden: false);
			yield return StartEventLogicCO(el, performAnimation);
			latestArrivedEventLogic = el;
			// The logic is recorded as the latest arrival and the incoming slot is cleared only
			// after its start coroutine has finished.
			incomingEventLogic = null;
			for (int i = 0; i < eventDefinition.classes.Count; i++)
			{
				EventClass cls = eventDefinition.classes[i];
				SetEventOfClassSeen(cls);
			}
			SetEventOfSeveritySeen(eventDefinition.Severity);
			// The witness message is suppressed during first placement and for internal events.
			if (!Game.I.isPerformingFirstPlacement && !latestArrivedEventLogic.eventDefinition.isInternal)
			{
				ShortMessageGUI.AddMessage(global::Cat.Localization.LocalizationEngine.GetText("msg_event_witness", latestArrivedEventLogic.eventDefinition.GetPrettyName()), latestArrivedEventLogic.eventDefinition);
			}
			MonoSingleton<BalanceHelper>.I.PrintArrivedEventBalance(el, incomingPrediction);
		}
	}

	/// <summary>
	/// Adds the logic to the active list before its appearance animation, so it counts as active
	/// while it appears. The flag passed to the animation is the inverse of performAnimation.
	/// </summary>
	public IEnumerator StartEventLogicCO(EventLogic el, bool performAnimation = true)
	{
		bool animate = !performAnimation;
		currentActiveEventLogics.Add(el);
		yield return el.StartAppearanceAnimationCO(animate);
		// Diagnostic check on child mini-animations: it logs when none is an execution, or when
		// all are. An empty set lands in the first branch because Any is false.
		if (DConfig.I.eventExecutionChecks)
		{
			if (!el.GetComponentsInChildren<AbstractMiniAnimation>().Any((AbstractMiniAnimation x) => x.IsExecution))
			{
				executionIssues += $"{el.GetEventDefinition()}NO EXECUTION FOUND\n";
				LogTestingError(el.GetEventDefinition(), "NO EXECUTION FOUND");
			}
			else if (el.GetComponentsInChildren<AbstractMiniAnimation>().All((AbstractMiniAnimation x) => x.IsExecution))
			{
				executionIssues += $"{el.GetEventDefinition()}Execution Only\n";
				LogTestingError(el.GetEventDefinition(), "Execution Only");
			}
		}
		DLog("Started: " + el.name);
	}

	/// <summary>
	/// Teardown runs in a fixed order: end animation for continuous logics, then moving the
	/// prediction from active to past, then the UI ending. After that come the execution end,
	/// waiting for floating pop-ups, removal from the active list, clearing any slot that holds
	/// this logic, and FinalDestroy last.
	/// </summary>
	private IEnumerator StopEventLogicCO(EventLogic el)
	{
		// Logics that are not active are rejected with an error log before any state is touched.
		if (currentActiveEventLogics.IndexOf(el) < 0)
		{
			global::Cat.Debug.LogError("Trying to stop an event that is not active! " + el.name);
			yield break;
		}
		if (el.Continuous)
		{
			yield return el.EndAnimationCO();
		}
		EventPrediction pred = el.Prediction;
		if (activePredictionsList.Contains(pred))
		{
			activePredictionsList.Remove(pred);
			pred.saveData.active = false;
			pastPredictionsList.Add(pred);
		}
		if (el.Continuous)
		{
			yield return Game.I.uiPredictionList.ContinuousEndingCO(el);
		}
		yield return el.EndExecutionCO();
		// Removal waits until every floating pop-up has arrived, so the logic stays active while
		// its pop-ups are still in flight.
		yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
		currentActiveEventLogics.Remove(el);
		if (el == currentMinorEventLogic)
		{
			currentMinorEventLogic = null;
			Game.I.uiPredictionList.RemoveActiveMinor();
		}
		if (el == currentWeatherEventLogic)
		{
			currentWeatherEventLogic = null;
			Game.I.uiPredictionList.RemoveActiveWeather();
		}
		if (el == currentSeasonEventLogic)
		{
			currentSeasonEventLogic = null;
			Game.I.uiPredictionList.RemoveActiveSeason();
		}
		el.FinalDestroy();
		DLog("Stopped: " + el.name);
	}

	/// <summary>
	/// Ends the appearance of the latest arrival. Non-continuous logics also play their end
	/// animation here, while continuous ones keep running until StopEventLogicCO. Pending scale
	/// modifications are committed even when there is no latest logic.
	/// </summary>
	public IEnumerator StopLastEventAppearanceAnimationCO()
	{
		if ((bool)latestArrivedEventLogic)
		{
			latestArrivedEventLogic.EndAppearanceAnimation();
			if (!latestArrivedEventLogic.Continuous)
			{
				yield return latestArrivedEventLogic.EndAnimationCO();
			}
		}
		scalesHandler.CommitLaterModifications();
	}

	public IEnumerator AnimateContinuousEventsCO()
	{
		// The loop iterates over a snapshot because the active list can change while this
		// coroutine yields.
		List<EventLogic> tmpCurrentActiveEventLogics = new List<EventLogic>(currentActiveEventLogics);
		for (int iLogic = 0; iLogic < tmpCurrentActiveEventLogics.Count; iLogic++)
		{
			EventLogic logic = tmpCurrentActiveEventLogics[iLogic];
			// The conditions short-circuit: the logic must be continuous, must pass its continuous
			// check, and must prepare successfully with the true flag before the per-turn
			// animation runs.
			if (logic.Continuous && logic.CheckContinuousExecution() && logic.PrepareAndCheckExecution(out var _, true))
			{
				yield return logic.ContinuousEachTurnAnimationCO();
			}
		}
	}

	/// <summary>
	/// Rebuilds an active logic from a saved prediction by restoring its remaining turns and, for
	/// choice events, the saved choice path. Continuous logics load their animations in a separate
	/// coroutine that is not awaited. Unlike a fresh start, no minor, weather or season slot is set
	/// here.
	/// </summary>
	public EventLogic LoadActiveEventFromData(EventDefinition eventDef, EventPrediction pred)
	{
		EventLogic eventLogic = InstantiateEventLogicForDefinition(eventDef);
		if (eventLogic == null)
		{
			global::Cat.Debug.LogError("Could not load event logic for " + eventDef);
			return null;
		}
		eventLogic.ForceRemainingTurns(pred.saveData.remainingTurns);
		if (eventLogic.eventDefinition.IsChoice() && !string.IsNullOrEmpty(pred.saveData.choicePath))
		{
			eventLogic.GetComponentInChildren<PoseChoiceEventEffect>().ForceChoice(pred.saveData.choicePath);
		}
		if (eventLogic.Continuous)
		{
			StartCoroutine(eventLogic.LoadEventAnimationsCO());
		}
		currentActiveEventLogics.Add(eventLogic);
		DLog("EventController: Loaded active event logic " + eventLogic.name);
		return eventLogic;
	}

	/// <summary>
	/// Searches allEventDefinitions before allFixedEventDefinitions, and the first name match wins.
	/// If nothing matches it asserts and returns null.
	/// </summary>
	public EventDefinition FindEventByName(string name)
	{
		for (int i = 0; i < allEventDefinitions.Count; i++)
		{
			EventDefinition eventDefinition = allEventDefinitions[i];
			if (eventDefinition.name == name)
			{
				return eventDefinition;
			}
		}
		for (int j = 0; j < allFixedEventDefinitions.Count; j++)
		{
			EventDefinition eventDefinition2 = allFixedEventDefinitions[j];
			if (eventDefinition2.name == name)
			{
				return eventDefinition2;
			}
		}
		global::Cat.Debug.Assert(check: false, "Cannot find an Event named " + name);
		return null;
	}

	/// <summary>
	/// Loads every GameObject under the Resources folder EventLogics/.
	/// </summary>
	public static GameObject[] LoadAllEventLogicPrefabs()
	{
		return Resources.LoadAll<GameObject>("EventLogics/");
	}

	public static EventLogic LoadEventLogicPrefab(EventDefinition e)
	{
		return e.EventLogicPrefab;
	}

	public EventLogic InstantiateEventLogicByName(string name)
	{
		return InstantiateEventLogicForDefinition(FindEventByName(name));
	}

	/// <summary>
	/// Calls BuildEventLogic on the prefab's own component without cloning it, so the loaded asset
	/// itself is configured.
	/// </summary>
	private EventLogic CreateEventLogicPrefab(EventDefinition e)
	{
		EventLogic eventLogic = null;
		EventLogic original = LoadEventLogicPrefab(e);
		if (!original)
		{
			global::Cat.Debug.LogError("Could not find logic of event " + e.name);
		}
		else
		{
			eventLogic = original.GetComponent<EventLogic>();
			eventLogic.BuildEventLogic(e);
		}
		return eventLogic;
	}

	/// <summary>
	/// Clones the definition's prefab, parents it under this controller, builds it from the
	/// definition and names it with the current day. For example, definition X on day 12 becomes
	/// X_Day12. A missing prefab logs a warning, then an error, and returns null.
	/// </summary>
	public EventLogic InstantiateEventLogicForDefinition(EventDefinition e)
	{
		EventLogic original = null;
		EventLogic eventLogic = LoadEventLogicPrefab(e);
		if (!eventLogic)
		{
			global::Cat.Debug.LogWarning("SHOULD NEVER NOT FIND THE LOGIC! could not find logic of event " + e.name);
		}
		else
		{
			original = UnityEngine.Object.Instantiate(eventLogic);
		}
		if (original == null)
		{
			global::Cat.Debug.LogError("No logic for event " + e.name);
			return null;
		}
		original.transform.parent = base.transform;
		original.BuildEventLogic(e);
		original.name = $"{e.name}_Day{Game.CurrentDay}";
		return original;
	}

	/// <summary>
	/// Only one forced event is kept, and a later call overwrites the earlier one.
	/// </summary>
	public void ForceAsNextEvent(EventDefinition _ev)
	{
		forcedNextEvent = _ev;
	}

	/// <summary>
	/// A forced prediction already pending blocks a new one. The new prediction is a Destiny type,
	/// is given GConfig.PredictionTurns, and has its destiny defined immediately.
	/// </summary>
	public void ForceAsNextPrediction(EventDefinition _ev, bool destiny = false)
	{
		if (forcedNextPrediction != null)
		{
			global::Cat.Debug.LogWarning("We already have a forced prediction!");
			return;
		}
		forcedNextPrediction = new EventPrediction(GConfig.PredictionTurns, _ev, PredictionType.Destiny);
		forcedNextPrediction.InitDestiny();
		forcedNextPrediction.DefineDestiny();
	}

	/// <summary>
	/// Requires justPassedPrediction to be set.
	/// </summary>
	public void ForceEventFulfilling()
	{
		justPassedPrediction.SetFulfilled();
	}

	/// <summary>
	/// A prediction with zero turns left is treated as already arrived: it joins the active
	/// predictions and is shown as passed on the current day. Otherwise it is queued, optionally
	/// replacing an existing entry, and inserted into the UI list.
	/// </summary>
	public void ForceInsertNewEventPrediction(EventPrediction prediction, bool overrideExisting = false)
	{
		if (prediction.turnsBeforeArrival == 0)
		{
			AddToActivePredictions(prediction);
			Game.I.uiPredictionList.InsertPassedPrediction(prediction, Game.CurrentDay);
			return;
		}
		AddToPredictionQueue(prediction, false, overrideExisting);
		Game.I.uiPredictionList.ForceInsertNewEventPrediction(prediction);
	}

	public EventDefinition ChooseNewEventForPrediction(EventPrediction eventPrediction)
	{
		// A Risk prediction fizzles into a stub event when the flag is on, the scale's raw value
		// is 0 and there is no strength modifier.
		if (FIZZLE_AT_ZERO_THREAT && eventPrediction.nature == EventNature.Risk && scalesHandler.GetRawAndCounterProductiveValue(eventPrediction.ScaleDef) == 0 && eventPrediction.saveData.StrengthMod == 0)
		{
			global::Cat.Debug.LogError("FIZZLING risk with scale at zero");
			EventDefinition eventDefinition = PrepareStubEvent(eventPrediction.eventClass, eventPrediction.nature);
			eventPrediction.Event = eventDefinition;
			return eventDefinition;
		}
		// An event already predicted is kept. The exception is when events are chosen only at
		// arrival and the prediction is chained: if the scale conditions no longer hold, it is
		// re-chosen from the parent prediction's event and choice path.
		if (!SimulatingFutureEvent && eventPrediction.PredictedAlsoTheEvent())
		{
			if (GConfig.I.NextEventsChosenOnlyAtArrival && eventPrediction.ChainedFromPrediction != null)
			{
				EventPrediction chainedFromPrediction = eventPrediction.ChainedFromPrediction;
				float weightAcc = 0f;
				string why = "";
				if (!CheckScaleConditionsWeight(eventPrediction, eventPrediction.Event, eventPrediction.saveData.StrengthMod, ref weightAcc, ref why, eventPrediction.nature))
				{
					eventPrediction.Event = Game.I.eventController.ChooseNextEvent(chainedFromPrediction, chainedFromPrediction.Event, chainedFromPrediction.saveData.choicePath, null, eventPrediction.saveData.ChainDepth, eventPrediction.nature);
				}
			}
			return eventPrediction.Event;
		}
		EventDefinition eventDefinition2;
		if (eventPrediction.ChainedFromPrediction != null)
		{
			EventPrediction chainedFromPrediction2 = eventPrediction.ChainedFromPrediction;
			eventDefinition2 = Game.I.eventController.ChooseNextEvent(chainedFromPrediction2, chainedFromPrediction2.Event, chainedFromPrediction2.saveData.choicePath, null, eventPrediction.saveData.ChainDepth, eventPrediction.nature);
		}
		else
		{
			eventDefinition2 = ChooseNewEventsForPrediction(eventPrediction, 1)[0];
		}
		// The chosen definition is stored on the prediction as well as returned.
		eventPrediction.Event = eventDefinition2;
		return eventDefinition2;
	}

	private List<EventDefinition> ChooseNewEventsForPrediction(EventPrediction eventPrediction, int nEvents)
	{
		List<EventDefinition> chosenEvents = new List<EventDefinition>();
		// In test-all mode the definitions are walked in order, one per call, using a running
		// index.
		if (Config.TEST_ALL_EVENTS)
		{
			EventDefinition item = allEventDefinitions[allEventsTestIndex];
			allEventsTestIndex++;
			chosenEvents.Add(item);
			return chosenEvents;
		}
		if (!SimulatingFutureEvent && eventPrediction.PredictedAlsoTheEvent())
		{
			chosenEvents.Add(eventPrediction.Event);
			return chosenEvents;
		}
		bool canFallbackToRisk = GConfig.I.FallbackFlowsToWeathersOrRisks && eventPrediction.nature == EventNature.ScaleFlow;
		EventClass eventClass = eventPrediction.eventClass;
		// An ANY class is resolved to the prediction scale's own class, except for Minor
		// predictions.
		if (eventClass.isAny && eventPrediction.nature != EventNature.Minor)
		{
			eventClass = eventPrediction.ScaleDef.eventClass;
			global::Cat.Debug.Log("Adding this ANY event underneath " + eventClass.name);
		}
		chosenEvents = ChooseNewEvents(eventClass, eventPrediction.nature, ignoreConstraints: false, ignoreDelta: false, ignoreExcluded: false, null, mustFindIt: !canFallbackToRisk, nEvents, "", null, eventPrediction.saveData.StrengthMod, eventPrediction.saveData.ChainDepth, eventPrediction.PredictionType, forcedFated: false, eventPrediction);
		// Scale-flow predictions that may fall back first search without mustFindIt. If nothing is
		// found, or every result is fake, the search is retried as Risk with mustFindIt, zero
		// strength and depth, and the unresolved class.
		if (canFallbackToRisk && (ListUtilities.IsEmpty(chosenEvents) || chosenEvents.All((EventDefinition x) => x != null && x.isFake)))
		{
			if (ListUtilities.IsEmpty(chosenEvents) || chosenEvents.All((EventDefinition x) => x.isFake))
			{
				DLog("Fallback to Risk");
				chosenEvents = ChooseNewEvents(eventPrediction.eventClass, EventNature.Risk, ignoreConstraints: false, ignoreDelta: false, ignoreExcluded: false, null, mustFindIt: true, nEvents, "", null, 0, 0, eventPrediction.PredictionType, forcedFated: false);
			}
		}
		return chosenEvents;
	}

	/// <summary>
	/// A forced lucky flag always wins. Otherwise the config must enable lucky chances before the
	/// pseudo-random roll is consulted.
	/// </summary>
	private bool TestLuckySubstitution()
	{
		if (useForcedEventLucky)
		{
			return true;
		}
		if (!GConfig.I.LuckyEventChanceEnabled)
		{
			return false;
		}
		return luckyPseudoRandomizer.Roll();
	}

	private int RollThreatDelta()
	{
		if (!GConfig.I.randomizeThreatDelta)
		{
			return 0;
		}
		int result = 0;
		// The roll maps to a delta by thresholds: up to 0.5 gives 0, up to 0.8 gives -1, and above
		// that gives -2. For example, a roll of 0.65 yields -1.
		switch (CRandom.I.Float(true))
		{
		case <= 0.5f:
			result = 0;
			break;
		case <= 0.8f:
			result = -1;
			break;
		default:
			result = -2;
			break;
		}
		return result;
	}

	/// <summary>
	/// The selection is run only for its side effect of filling lastPapableEvents, and the result
	/// is then a membership test on that list.
	/// </summary>
	public bool CanChooseNext(EventDefinition eDef, bool ignoreConstraints = false)
	{
		ChooseNewEvents(eDef.GetMainClass(), eDef.Nature, ignoreConstraints, ignoreDelta: false, ignoreExcluded: false, null, mustFindIt: true, 1, "", null, 0, 0, PredictionType.Risk, forcedFated: false);
		return lastPapableEvents.Contains(eDef);
	}

	public EventDefinition ChooseNextEvent(EventPrediction previousPrediction, EventDefinition previousEvent, string chosenChoicePath, List<EventDefinition> eventsToAvoid, int previousDepth, EventNature currentEventNature)
	{
		EventClass eventClass = previousEvent.GetMainClass();
		// A temperature class is resolved to Heat or Cold according to the season at the parent
		// prediction's predicted arrival turn.
		if (eventClass.isTemperature)
		{
			eventClass = (Game.I.yearController.IsHotSeasonAt(previousPrediction.PredictedArrivalTurn) ? HeatClass : ColdClass);
		}
		// The lucky pick searches the previous event's main class, not the resolved one, and is
		// used only if it is not fake. Otherwise selection continues normally.
		if (TestLuckySubstitution())
		{
			global::Cat.Debug.Log("We triggered a LUCKY substitution!");
			EventDefinition eventDefinition = ChooseNewEvents(previousEvent.GetMainClass(), EventNature.Lucky, ignoreConstraints: false, ignoreDelta: false, ignoreExcluded: false, previousEvent, mustFindIt: false, 1, chosenChoicePath, eventsToAvoid, 0, 0, PredictionType.Risk, forcedFated: false)[0];
			if (!eventDefinition.isFake)
			{
				return eventDefinition;
			}
		}
		// For fate-chaining or weather events, the class is taken from the first scale change of
		// the first raise-scale effect on the prefab, trying the game-element variant before the
		// void variant.
		if (previousEvent.WillFateChain || previousEvent.IsWeather())
		{
			RaiseScaleGameElementEventEffect[] components = previousEvent.EventLogicPrefab.GetComponents<RaiseScaleGameElementEventEffect>();
			if (ListUtilities.HasElements(components))
			{
				eventClass = components[0].scaleChanges[0].scale.eventClass;
			}
			else
			{
				RaiseScaleVoidEventEffect[] components2 = previousEvent.EventLogicPrefab.GetComponents<RaiseScaleVoidEventEffect>();
				if (ListUtilities.HasElements(components2))
				{
					eventClass = components2[0].scaleChanges[0].scale.eventClass;
				}
			}
		}
		// Chain depth grows by one per link but resets after a Season event. For example,
		// previousDepth 2 gives 3, while a Season parent gives 0.
		int previousDepth2 = previousDepth + 1;
		int depth = ((previousEvent.Nature != EventNature.Season) ? previousDepth2 : 0);
		// Deadly chains stay Deadly. Otherwise the nature depends on ALWAYS_FATED_ONLY.
		EventNature eventNature = (ALWAYS_FATED_ONLY ? EventNature.ToBe : EventNature.ScaleFlow);
		if (currentEventNature == EventNature.Deadly)
		{
			eventNature = EventNature.Deadly;
		}
		return ChooseNewEvents(eventClass, eventNature, ignoreConstraints: false, ignoreDelta: false, ignoreExcluded: false, previousEvent, mustFindIt: false, 1, chosenChoicePath, eventsToAvoid, 0, depth, PredictionType.Risk, forcedFated: false)[0];
	}
}
