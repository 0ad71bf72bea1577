/*
 * Runs the event and prediction cycle of a turn-based game. Predictions wait in
 * nextPredictionsList and are counted down each turn. When one triggers, an event definition is
 * chosen for it, prepared into an EventLogic, and the prediction moves to the active list.
 * CheckForNewEvents is the end-of-turn entry: it adds new predictions (debug, forced, an initial
 * scripted sequence or random), resolves arrivals, then decrements active events, and StartNewDay
 * later stops events whose turns have run out. Visions reveal queued predictions in the GUI once
 * they come within vision range, and once the apocalypse has arrived no regular predictions are
 * added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public partial class EventController : MonoBehaviour, IClearable, ISaveable
{
	// -------------------- invalidation --------------------
	public void ClearAllEvents()
	{
		// Destroys every child EventLogic through its coroutine and empties all prediction, event
		// and exclusive-tag history, including the saved hidden tags. When events are disabled it
		// does nothing and the lists keep their contents. The lists are emptied at once, without
		// waiting for the teardown coroutines.
		if (!GConfig.I.EnabledEvents) return;

		foreach (EventLogic ev in GetComponentsInChildren<EventLogic>())
		{
			StartCoroutine(ev.DestroyEventLogicCO());
		}

		currentActiveEventLogics.Clear();
		nextPredictionsList.Clear();
		activePredictionsList.Clear();
		pastPredictionsList.Clear();
		pastEventsList.Clear();
		exclusiveTagsList.Clear();
		saveData.hiddenExclTagsList.Clear();
	}

	public void ClearCurrentEvents()
	{
		// A lighter reset than ClearAllEvents: pending and active predictions and the prediction
		// GUI are dropped, but past predictions, past events and exclusive tags are kept. Unlike
		// ClearAllEvents it also runs when events are disabled.
		foreach (EventLogic ev in GetComponentsInChildren<EventLogic>())
		{
			StartCoroutine(ev.DestroyEventLogicCO());
		}

		predictionsListGUI.Clear();
		currentActiveEventLogics.Clear();
		nextPredictionsList.Clear();
		activePredictionsList.Clear();
	}

	// ------- GAME LOGIC FLOW CONTROL --------
	public void InitialiseNewGameStart()
	{
		// Order matters: the completed-choice strings are reset, initial visions are generated,
		// and only then are the starting events executed.
		CompleteChoices = string.Empty;
		CompleteChoiceStatus = string.Empty;
		GenerateInitialVisions();
		LoadInitialEvents();
	}

	private void LoadInitialEvents()
	{
		if (!GConfig.I.EnabledEvents) return;

		// Start events are the fixed initially active events plus those of every
		// StartingEventsElderTrait the current elder has. Weather events are forced with a destiny
		// prediction dated to the configured start day; any other event is executed without
		// animation.
		List<EventDefinition> startEvents = new List<EventDefinition>();
		startEvents.AddRange(initialAlreadyActiveEvents);
		List<TraitDefinition> startingTraits = Game.I.elderDefinitionHandler.GetTraitsFast<StartingEventsElderTrait>();

		foreach (var trait in startingTraits)
		{
			// The cast relies on GetTraitsFast returning only StartingEventsElderTrait
			// definitions; a definition of any other type would throw InvalidCastException here.
			startEvents.AddRange(((StartingEventsElderTrait)trait).StartEvents);
		}

		for (int i = 0; i < startEvents.Count; i++)
		{
			if (startEvents[i].IsWeather())
			{
				ForceWeatherEventWithPrediction(startEvents[i], TConfig.I.StartDay);
			}
			else
			{
				ForceEventExecution(startEvents[i], false);
			}
		}
	}

	public IEnumerator InitialisePostLoad()
	{
		if (!GConfig.I.EnabledEvents) yield break;

		// To prevent additional predictions on game restarts
		if (!GConfig.I.UseForcedEventSequence)
		{
			initialPredictionsSequence.Clear();
		}

		yield return predictionsListGUI.InitialisePostLoad();
	}

	public void EndGame()
	{
		if (!GConfig.I.EnabledEvents) return;
		EndLogging();
	}

	public void CheckForNewEvents()
	{
		// No new events once the post-end-game state is reached, nor when events are disabled.
		if (Game.I.saveData.postEndGame) return;

		if (!GConfig.I.EnabledEvents) return;

		PrintScaleTargets();

		// Reset every turn; only TestWhetherAnEventIsComingTonight can set it back to true, when
		// it prepares an event.
		_hasPreparedEvent = false;
		// Early days are skipped entirely unless something is forced or a prediction is already
		// queued. Example: with TurnsBeforePredictionsStart = 3 and an empty queue, day 2 returns
		// here, so active events do not lose a turn either.
		if (Game.CurrentDay < GConfig.I.TurnsBeforePredictionsStart && !HasSomeForcedEvent && !HasSomeForcedPrediction && nextPredictionsList.Count == 0) return;

		// Predictions added here are already counted down by the arrival test that follows in the
		// same call.
		TestForNewPredictions();
		TestWhetherAnEventIsComingTonight();

		// Active events lose a turn only after arrivals are resolved; StartNewDay is what removes
		// those that have finished.
		DecreaseActiveEventsRemainingTurns();
		predictionsListGUI.UpdateAllPredictions_EndOfTurn();

		if (justPassedPrediction != null)
		{
			// To Stop syncing any debug powers from loaded data
			justPassedPrediction.SetPassed();
		}
	}

	private void PrintScaleTargets()
	{
		// Builds one multi-line string with each gameplay scale's target value so the dump is
		// logged as a single entry.
		if (DConfig.I.eventTargetThreatVerbose)
		{
			string s = "Target Threats";
			for (int i = 0; i < scalesHandler.GameplayScales.Count; i++)
			{
				ScaleDefinition scaleDef = scalesHandler.GameplayScales[i];
				s += $"\n{scaleDef.name}: {scalesHandler.GetScaleTargetValue(scaleDef)}";
			}

			Cat.Debug.Log(s);
		}
	}

	private void Update()
	{
	}

	private void StartNewDay()
	{
		if (!GConfig.I.EnabledEvents) return;

		RemoveExpiredActiveEvents();
		predictionsListGUI.UpdateAllPredictions_StartOfTurn();
	}

	private void RemoveExpiredActiveEvents()
	{
		// The reverse walk keeps indexes valid should an entry leave the list during the loop.
		for (int i = currentActiveEventLogics.Count - 1; i >= 0; i--)
		{
			EventLogic ev = currentActiveEventLogics[i];
			if (ev.HasFinishedRemainingTurns())
			{
				StartCoroutine(StopEventLogicCO(ev));
			}
		}
	}

	private void DecreaseActiveEventsRemainingTurns()
	{
		for (int i = currentActiveEventLogics.Count - 1; i >= 0; i--)
		{
			currentActiveEventLogics[i].DecreaseRemainingTurns();
		}
	}

	// ------ Apocalypse -------
	public IEnumerator HandleApocalypseIncomingCO()
	{
		// Each guard ends the coroutine early: apocalypse disabled, already arrived, or start
		// condition not yet met.
		if (!GConfig.I.EnabledApocalypse) yield break;
		if (apocalypseController.Arrived) yield break;
		if (!apocalypseController.ApocalypseShouldStart()) yield break;

		// When doomsday is called, the save marks the apocalypse as called manually, the camera
		// follows the building whose definition ID is 498, a bell plays, that building is ruined,
		// and the scales are forced to their threat target for the forced start turn.
		if (apocalypseController.DoomsdayIsCalled())
		{
			Game.I.eventController.saveData.apocalypseCalledManually = true;
			Building apocBuilding = null;
			for (int i = 0; i < Game.I.buildingsHandler.currentBuildings.Count; i++)
			{
				Building b = Game.I.buildingsHandler.currentBuildings[i];
				if (b.definition.ID == 498)
				{
					apocBuilding = b;
					break;
				}
			}
			yield return Game.I.cameraZoomer.ZoomFollowCO(apocBuilding.transform, false, false);
			MonoSingleton<AudioController>.I.Play("ominous_bell", 0f, 0f, false, false, 1f, false, SfxType.UI, false);
			yield return new WaitForSeconds(2);
			apocBuilding.Ruin();
			yield return new WaitForSeconds(4);
			TConfig.I.ForceScalesAtThreatTarget(GConfig.I.TurnApocalypseForcefullyStarts);
		}

		// Arrival and its day are recorded before the animation; PredictApocalypseEventsCO later
		// measures its shift from DayOfArrival.
		apocalypseController.Arrived = true;
		apocalypseController.DayOfArrival = Game.CurrentDay;

		Game.I.statisticsHandler.Increment(StatisticType.N_APOCALYPSE_REACHED);
		yield return apocalypseController.AnimateIncomingCO();

		if (VersionChecker.GameUniqueVersion >= 103)
		{
			// Mini apocalypses are rolled only before TargetEndGameDays. Each becomes an
			// apocalyptic destiny prediction and is queued, where the occupied-day rule can push
			// it one or more turns later.
			if (Game.CurrentDay < GConfig.I.TargetEndGameDays)
			{
				foreach (var pred in apocalypseController.RollMiniApocalypses())
				{
					pred.turnsBeforeArrival = pred.turnsBeforeArrival;
					pred.InitDestiny();
					pred.apocaliptic = true;
					pred.saveData.predType = PredictionType.ApocalypticMini;
					pred.DefineDestiny();

					if (LOG_START_VISIONS) Cat.Debug.LogWarning($"Adding mini apocalypse: {pred}");
					AddToPredictionQueue(pred, false);
				}
			}
		}

		// Listeners are told of the start only after the animation and after any mini apocalypses
		// are queued.
		Game.I.onStartApocalypse.Trigger();
	}

	public IEnumerator HandleApocalypseEndingCO()
	{
		if (!GConfig.I.EnabledApocalypse) yield break;
		if (apocalypseController.Finished) yield break;
		if (!apocalypseController.ShouldFinishNow()) yield break;

		// Finished is set before the ending animation, so a second call made during it stops at
		// the guard above.
		apocalypseController.Finished = true;
		yield return apocalypseController.AnimateEndingCO();

		Game.I.onResetApocalypse.Trigger();
	}

	public IEnumerator PredictApocalypseEventsCO()
	{
		// Cancel all other prediction
		Game.I.eventController.nextPredictionsList.RemoveAll(x => !x.apocaliptic);

		// The GUI list is copied to an array so the removals made inside the loop do not disturb
		// the iteration.
		IUIPrediction[] uiPredictions = Game.I.uiPredictionList.UIPredictions.ToArray();
		foreach (IUIPrediction uiPrediction in uiPredictions)
		{
			yield return Game.I.uiPredictionList.RemovePredictionCO(uiPrediction);
		}
		Game.I.scalesHandlerGUI.CheckAllBalanceVisibility();

		EventPrediction[] apocalypsePredictions = Game.I.eventController.nextPredictionsList.Where(x => x.apocaliptic).ToArray();
		// Every apocalyptic prediction is moved earlier by the gap between the forced start turn
		// and the arrival day. Example: forced start 40 and arrival 35 give deltaDays 5, so a
		// prediction 7 turns away becomes 2.
		int deltaDays = GConfig.I.TurnApocalypseForcefullyStarts - apocalypseController.DayOfArrival;

		for (int i = 0; i < apocalypsePredictions.Length; i++)
		{
			EventPrediction prediction = apocalypsePredictions[i];
			prediction.turnsBeforeArrival -= deltaDays;

			// Reveals are staggered by half a second each and started without waiting for them;
			// the final 4-second wait leaves time for the last animations.
			yield return new WaitForSeconds(0.5f);

			// These predictions are still in nextPredictionsList, so the Contains check in
			// AddToPredictionQueue skips the queuing and only the visual insertion takes effect.
			StartCoroutine(DirectAddNewPredictionCO(prediction));
		}

		yield return new WaitForSeconds(4f);
	}

	// -------------- GETTERS & CHECKERS --------
	public bool ApocalypseIsFinished()
	{
		return apocalypseController.Finished;
	}

	public bool ApocalypseHasArrived()
	{
		if (apocalypseController == null) return false;
		return apocalypseController.Arrived;
	}

	/// <summary>
	/// True only between arrival and ending; with no apocalypse controller, ApocalypseHasArrived is
	/// false and the finished check is never reached.
	/// </summary>
	public bool ApocalypseIsOn => ApocalypseHasArrived() && !ApocalypseIsFinished();

	// - predictions and events -
	private void TestForNewPredictions()
	{
		// PossibleNextPredictions is emptied every turn, even when no prediction gets added.
		PossibleNextPredictions.Clear();

		if (apocalypseController.Arrived) return;

		// First if debug forced
		EventPrediction debugPred = NextDebugPrediction();
		// At most one source adds a prediction per turn, in strict priority: a debug prediction,
		// then an externally forced one, then the initial scripted sequence, and random
		// predictions only after that sequence is used up and outside the tutorial scene.
		if (debugPred != null && debugPred.eventClass.NotNull())
		{
			// We can force it by setting in debug the prediction
			Cat.Debug.LogError("PREDICTING FORCED: " + debugPred.GetAvailableName());
			AddToPredictionQueue(debugPred, false);
		}
		else if (forcedNextPrediction != null && forcedNextPrediction.eventClass.NotNull())
		{
			// This is forced prediction of the event class from the outside
			AddToPredictionQueue(forcedNextPrediction, false);
			// Cleared so the forced prediction is queued only once.
			forcedNextPrediction = null;
		}
		else if (initialEventsSequenceIndex < initialPredictionsSequence.Count)
		{
			// If we have defined an initial sequence of predictions, we use it until is done
			InitialPrediction initPrediction = initialPredictionsSequence[initialEventsSequenceIndex];
			// Each scripted entry fires only on its exact day. Example:
			// TurnsBeforePredictionsStart 3 and delta 2 queue it on day 5. On any other day the
			// index stays put, so later entries wait behind it.
			if (Game.CurrentDay == (GConfig.I.TurnsBeforePredictionsStart + initPrediction.predictionTurnDelta))
			{
				DLog($"We force the event prediction to play {initPrediction.prediction.GetAvailableName()}");
				// The arrival distance is reset to the standard prediction turns, whatever value
				// the entry held.
				initPrediction.prediction.turnsBeforeArrival = GConfig.PredictionTurns;
				AddToPredictionQueue(initPrediction.prediction, false);
				initialEventsSequenceIndex++;
			}
			else
			{
				DLog($"No event forced, following current initial predictions list");
			}
		}
		else if(!Config.IN_TUTORIAL_SCENE)
		{
			// We continue with regular RND predictions
			CheckRNDMinorPrediction();
			CheckRNDPrediction();
		}
	}

	private void CheckRNDMinorPrediction()
	{
		// With eventsEachDay set, all gates and the chance roll are skipped, so a minor prediction
		// is attempted on every call.
		if (!TConfig.I.eventsEachDay)
		{
			if (apocalypseController.Arrived) return;
			if (!GConfig.I.EnableRNDLuckyMinorPredictions) return;
			if (!MonoSingleton<MechanicsHandler>.I.HasUnlocked("Events_Minor", false)) return;
			if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted)) return;
			if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.RiskArrival)) return;

			float chance = GConfig.I.RNDLuckyMinorPredictionChance;
			if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.MoreMiniEvents))
			{
				// Elders with the MoreMiniEvents trait roll at three times the chance, e.g. 0.1
				// becomes 0.3.
				chance *= 3;
			}

			if (!CRandom.I.RollControlled(chance)) return;
		}

		// Candidate classes leave out the 'any' class and every class whose scale balance is
		// disabled.
		var usableEventClasses = gameplayClassesList.Where(x => !x.isAny && Game.I.scalesHandler.GetBalance(x.scale).saveData.Enabled);
		EventClass chosenClass = RandomUtilities.ChooseOne(usableEventClasses);

		// Minor predictions arrive in one turn and are dropped rather than delayed when that day
		// is already taken.
		EventPrediction ep = new EventPrediction(1, chosenClass, EventNature.Minor, PredictionType.Minor);
		AddToPredictionQueue(ep, true);
	}

	private void CheckRNDPrediction()
	{
		if (apocalypseController.Arrived) return;
		if (!GConfig.I.EnableRNDPredictions) return;
		if (!CanSupportMoreRNDPredictions()) return;
		
		bool predicting;
		EventClass chosenClass;
		bool forcedPred;
		// The class chooser decides whether a prediction happens at all; the nature is chosen from
		// the class only when it does.
		ChooseRndPredictionEventClass(out predicting, out chosenClass, out forcedPred);
		if (predicting)
		{
			EventPrediction ep = new EventPrediction(GConfig.PredictionTurns, chosenClass, ChooseRndPredictionEventNature(chosenClass), PredictionType.Risk);
			Cat.Debug.LogWarning($"Added RND prediction {ep}");
			AddToPredictionQueue(ep, false);
		}
	}

	// Don't feel too satisfied about this name
	public void CheckCircumstantialPredictions()
	{
		if (apocalypseController.Arrived) return;
		// Circumstantial predictions are skipped when their arrival would reach or pass the day
		// the apocalypse starts. Example: day 20 with 5 circumstantial turns and the apocalypse on
		// day 25 returns here.
		if (Game.CurrentDay + GConfig.I.CircumstantialPredictionTurns >= MonoSingleton<YearController>.I.DayApocalypseStarts) return;
		if (!GConfig.I.EnableCircumstantialPredictions) return;
		if (!PredictionsAreEnabled()) return;
		if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.RiskArrival)) return;

		// Choose Event class - use a certain probability and a describer
		eventClassChooser.ChooseCircumstanceEventClass(out var predicting, out var chosenClass);

		if (predicting)
		{
			EventPrediction ep = new EventPrediction(GConfig.I.CircumstantialPredictionTurns, chosenClass, EventNature.Risk, PredictionType.Circumstantial);

			ep.CheckConversionToMortal();

			Cat.Debug.LogWarning($"Added CIRCUMSTANTIAL prediction {ep}");
			AddToPredictionQueue(ep, false);
		}
	}

	public List<EventPrediction> PreparePossiblePredictions(int turnsBeforeArrival, EventClass chosenClass, EventNature chosenNature)
	{
		// Builds the alternatives offered by a steering vision: NSteeringVisions candidates, or
		// one when augur choice is off. Each is a copy of the template prediction holding a
		// concrete event and that event's nature. The list has as many entries as
		// ChooseNewEventsForPrediction returns.
		int AMOUNT = GConfig.I.NSteeringVisions;
		if (!GConfig.I.EnableAugurChoice) AMOUNT = 1;

		List<EventPrediction> returnList = new List<EventPrediction>();
		EventPrediction ep = new EventPrediction(turnsBeforeArrival, chosenClass, chosenNature, PredictionType.Risk);

		List<EventDefinition> choices = ChooseNewEventsForPrediction(ep, AMOUNT);
		for (int i = 0; i < choices.Count; i++)
		{
			EventDefinition ev = choices[i];
			var possiblePrediction = new EventPrediction(ep.turnsBeforeArrival, ep.eventClass, ep.nature, PredictionType.Risk);
			possiblePrediction.Event = ev;
			// If we end up without an event, we use the default nature
			possiblePrediction.nature = ev != null ? ev.Nature : default(EventNature);

			returnList.Add(possiblePrediction);
		}

		return returnList;
	}

	public void ChooseRndPredictionEventClass(out bool predicting, out EventClass chosenClass, out bool forcedPred)
	{
		eventClassChooser.ChoosePredictionEventClass(out predicting, out chosenClass, out forcedPred);
	}
	// ------------ possible future path via events inspection

	public bool CanSupportMoreRNDPredictions()
	{
		// No random predictions before predictions start; after that, random ones are added only
		// while fewer than ThresholdForRndPredictions queued predictions are in vision range.
		// Example: with threshold 2 and two in range it returns false.
		if (Game.CurrentDay < GConfig.I.TurnsBeforePredictionsStart) return false;

		var arrivingInRange = nextPredictionsList.Count(ep => ep.ArrivesInVisionRange);
		return arrivingInRange < GConfig.I.ThresholdForRndPredictions;
	}


	public bool ArrivesInVisionRangePlusDelta_DestinyOnly(EventClass eClass)
	{
		// Same search as ArrivesInVisionRangePlusDelta, but it counts only predictions whose
		// destiny is still undefined; both pass a delta of 0.
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			var ep = nextPredictionsList[i];

			if(ep.eventClass == eClass)
			{
				if(ep.IsUndefinedDestiny)
				{
					if (ep.GetArrivesInVisionRangePlusDelta(0)) return true;
				}
			}
		}

		return false;
	}

	public bool ArrivesInVisionRangePlusDelta(EventClass eClass)
	{
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			var ep = nextPredictionsList[i];

			if (ep.eventClass == eClass)
			{
				if (ep.GetArrivesInVisionRangePlusDelta(0)) return true;
			}
		}

		return false;
	}

	private float GetEventAppearChance()
	{
		if (TConfig.I.eventsEachDay) return 1.0f;
		if (GConfig.I.firstEventAlwaysHappens && Game.CurrentDay == GConfig.I.TurnsBeforePredictionsStart)
		{
			DLog($"Events start at day {GConfig.I.TurnsBeforeEventsStart} and the first is predicted asap: now!!");
			return 1.0f;
		}

		return 1.0f;

	}

	public void AddToPredictionQueue(EventPrediction ep, bool skipIfDayIsOccupied = false, bool overrideExisting = false, int visionTurns = 0)
	{
		// Don't duplicate
		if (nextPredictionsList.Contains(ep)) return;

		// When testing values with a positive start day, predictions arriving before that day are
		// dropped.
		if (TConfig.I.allowTestingValues && TConfig.I.StartDay > 0)
		{
			if (ep.PredictedArrivalTurn < TConfig.I.StartDay) return;
		}

		// A visionTurns of 0 means the prediction's own default is used, and the value is stored
		// in its save data.
		if (visionTurns == 0) visionTurns = ep.DefaultVisionPredictionTurns;
		ep.saveData.visionTurns = visionTurns;

		if (overrideExisting)
		{
			// Overriding removes every other queued prediction with the same arrival distance
			// instead of moving this one.
			nextPredictionsList.RemoveAll(pr => pr.turnsBeforeArrival == ep.turnsBeforeArrival && pr != ep);
		}
		else
		{
			// If the arrival day is occupied, we delay the prediction 1 turn
			while (nextPredictionsList.Any(pr => pr.turnsBeforeArrival == ep.turnsBeforeArrival && pr != ep))
			{
				// Each pass moves the arrival one turn later until the day is free. Example:
				// arrivals 3 and 4 taken, a new one at 3 lands on 5. With skipIfDayIsOccupied it
				// is dropped at the first clash instead.
				if (skipIfDayIsOccupied) return;
				ep.turnsBeforeArrival++;
			}
		}

		// Doesn't have already
		nextPredictionsList.Add(ep);
		ep.RegisterUID();

		// To keep track of the choices made
		if (ep.PredictedAlsoTheEvent())
		{
			AddExclusiveBranching(ep.Event, true);
		}

		// Predictions added while the game is loading are not counted in the statistics.
		if (!Game.I.IsCurrentlyLoading)
		{
			Game.I.statisticsHandler.Increment(StatisticType.N_EVENTS_PREDICTED);
		}
	}

	// ---------------- BATTALIONS AND EVENTS -------------
	public EventPrediction GetPredictionByUID(int UID)
	{
		// Searches pending, then active, then past predictions and returns the first match; UID 0
		// or an unknown UID gives null.
		if (UID == 0) return null;
		EventPrediction result = null;
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction ep = nextPredictionsList[i];
			if (ep.saveData.UID == UID)
			{
				result = ep;
				break;
			}
		}

		if (result == null)
		{
			for (int i = 0; i < activePredictionsList.Count; i++)
			{
				EventPrediction ep = activePredictionsList[i];
				if (ep.saveData.UID == UID)
				{
					result = ep;
					break;
				}
			}
		}

		if (result == null)
		{
			for (int i = 0; i < pastPredictionsList.Count; i++)
			{
				EventPrediction ep = pastPredictionsList[i];
				if (ep.saveData.UID == UID)
				{
					result = ep;
					break;
				}
			}
		}

		return result;
	}

	// STEERING VISION
	public IEnumerator StartSteeringCO(List<EventPrediction> possiblePredictions)
	{
		if (!PredictionsAreEnabled()) yield break;
		if (!possiblePredictions.HasElements()) yield break;

		// Plays the vision intro and lowers the camera by one unit. It then stores the player's
		// pick, or a random pick when augur choice is off, in visionChosenPrediction before
		// showing pending visions. The pick is only stored here, not queued.
		Elder elder = Game.I.elder;

		yield return elder.StartVision();
		yield return Game.I.GameCutscenesHandler.CutsceneVisionCO();

		// Guarantees the popup position
		Vector3 defaultZoomPos = CameraZoomer.I.CurrentZoomPos;
		yield return CameraZoomer.I.ZoomToCO(defaultZoomPos + Vector3.down * 1f, false);

		if (GConfig.I.EnableAugurChoice)
			yield return Game.I.augurMessage.PoseChoiceCO(possiblePredictions, (i) => visionChosenPrediction = possiblePredictions[i]);
		else
			visionChosenPrediction = RandomUtilities.ChooseOne(possiblePredictions);

		yield return ShowPendingVisionsCO();

		yield return elder.StopVision();
	}

	public IEnumerator ShowPendingVisionsCO(bool withStartTime = false)
	{
		// Runs only when predictions are enabled (checked with -1) or the jump-to-day test flag is
		// set.
		if (!TConfig.I.JumpToThisDayNextTurn && !PredictionsAreEnabled(-1)) yield break;

		// The first prediction that needs a vision selects the cutscene; if none needs one,
		// nothing plays.
		EventPrediction nextToShow = null;
		for (int i = 0; i < nextPredictionsList.Count; i++)
		{
			EventPrediction ep = nextPredictionsList[i];
			if (MustShowVision(ep))
			{
				nextToShow = ep;
				break;
			}
		}

		if (nextToShow == null) yield break;
		if (nextToShow.IsPreventable())
		{
			nextToShow.CheckConversionToMortal();
		}

		// The start delay and every cutscene step are skipped under the fast-turn or skip-cutscene
		// flags, but the predictions are still inserted.
		if (withStartTime && !TConfig.I.SuperFastPassTurn_PrepareAnims && !TConfig.I.SkipCutscenes)
		{
			yield return new WaitForSeconds(GConfig.I.VisionStartTime);
		}

		_theOracleHasAppeared = true;
		Elder elder = Game.I.elder;

		Game.I.scalesHandlerGUI.SetPhaseShown(false, true);

		if (!TConfig.I.SuperFastPassTurn_PrepareAnims && !TConfig.I.SkipCutscenes)
		{
			yield return Game.I.GameCutscenesHandler.ProphecyVisionIncomingCO(nextToShow);
		}

		if (!TConfig.I.SuperFastPassTurn_PrepareAnims && !TConfig.I.SkipCutscenes)
		{
			yield return elder.StartVision();
		}

		// A copy is iterated so changes to nextPredictionsList during the yielded animations do
		// not disturb the loop.
		var currentPredictions = new List<EventPrediction>(nextPredictionsList);
		for (int iPred = 0; iPred < currentPredictions.Count; iPred++)
		{
			EventPrediction ep = currentPredictions[iPred];
			// MustShowVision is checked again and rejects predictions already in the GUI list, so
			// each one is inserted once.
			if (MustShowVision(ep))
			{
				yield return VisualAddNewPredictionCO(ep);
			}
		}

		if (!TConfig.I.SuperFastPassTurn_PrepareAnims && !TConfig.I.SkipCutscenes)
		{
			yield return elder.StopVision();
		}
	}

	private bool MustShowVision(EventPrediction prediction)
	{
		// No event before the Santa event appears
		if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa) && prediction.PredictedArrivalTurn > 100)
			return false;

		// A prediction is shown only if it is not already in the GUI, its scale balance is enabled
		// and it arrives within vision range.
		if (predictionsListGUI.HasPrediction(prediction))
			return false;

		// Predictions of disabled scales are still possible but not revealed
		if (!Game.I.scalesHandler.GetBalance(prediction.ScaleDef).saveData.Enabled) return false;

		if (prediction.ArrivesInVisionRange)
			return true;

		return false;
	}

	public IEnumerator DirectAddNewPredictionCO(EventPrediction prediction)
	{
		// In the tutorial scene nothing is queued or shown.
		if (Config.IN_TUTORIAL_SCENE) yield break;

		AddToPredictionQueue(prediction, false);
		yield return VisualAddNewPredictionCO(prediction);
	}

	private IEnumerator VisualAddNewPredictionCO(EventPrediction prediction, bool fastAnimation = true)
	{
		UIScalesHandler scalesHandlerGUI = Game.I.scalesHandlerGUI;
		IUIPrediction newUIPrediction = predictionsListGUI.InsertNewEventPrediction(prediction);
		// A null GUI element ends the coroutine without any animation.
		if (newUIPrediction == null) yield break;

		UIScaleBalance uiBalance = scalesHandlerGUI.GetUIScaleBalance(newUIPrediction);

		Sprite classSprite = prediction.eventClass.GetSmallBadClassSprite();
		classSprite = prediction.IncomingVisionIcon;

		Elder elder = Game.I.elder;

		// We move this in here, in case the previous vision didn't anyone show it
		yield return Game.I.scalesHandlerGUI.ShowOracleSpriteCO(elder.transform, classSprite);

		uiBalance.SetVisible(true);
		uiBalance.SquashClassImageUI();

		yield return predictionsListGUI.AnimateInsertionOfPredictionCO(newUIPrediction, fastAnimation);
	}


	public void TestChooseEventForPrediction(EventPrediction ep)
	{
		// Helper that logs which event ChooseNewEventForPrediction picks for the given prediction.
		EventDefinition ev = ChooseNewEventForPrediction(ep);
		Cat.Debug.LogError("Chosen: " + ev.name);
	}
	private void TestWhetherAnEventIsComingTonight()
	{
		if (TConfig.I.useTestEventNextTurn)
		{
			// The flag is consumed so the test event is inserted only once, arriving in one turn.
			TConfig.I.useTestEventNextTurn = false;

			EventPrediction ep = new EventPrediction(1, TConfig.I.testEvent, PredictionType.Risk);
			ForceInsertNewEventPrediction(ep);
		}

		if (HasSomeForcedDebugEvents())
		{
			// Forced debug events are added one per call, in order, directly to the list, so the
			// occupied-day rule of AddToPredictionQueue does not apply to them.
			Cat.Debug.LogError($"Adding debug event: {forcedDebugEvents[forcedDebugEventSequentialIndex].name}");
			nextPredictionsList.Add(new EventPrediction(1, forcedDebugEvents[forcedDebugEventSequentialIndex], PredictionType.Risk));
			forcedDebugEventSequentialIndex++;
		}

		EventPrediction nextStartPrediction = null;

		if (HasSomePredictions())
		{
			// Today's lists are rebuilt only when predictions exist; otherwise they keep the
			// previous turn's values.
			todayEvents.Clear();
			incomingPredictions.Clear();

			// Whether a prediction is fired or not, we must increase the countdown
			// Only for one event arrival allowed
			for (int i = 0; i < nextPredictionsList.Count; i++)
			{
				EventPrediction ep = nextPredictionsList[i];
				ep.Countdown();

				// Any forced event makes every queued prediction trigger this turn.
				if (ep.ShouldTrigger() || HasSomeForcedEvent)
				{
					ep.RegisterArrivalDay();
					incomingPrediction = ep;
					incomingPredictions.Add(ep);

					DLog($"{ep.GetAvailableName()} event is coming!");

					EventDefinition incomingEvent = ChooseNewEventForPrediction(ep);
					if (incomingEvent != null)
					{
						// The queued prediction holding the chosen event; when several trigger,
						// the last one found overwrites the earlier ones.
						nextStartPrediction = nextPredictionsList.Find(pred => pred.Event == incomingEvent);

						// Events outside the fixed definitions get empty save data on their first
						// arrival, so later lookups by ID find an entry.
						if (!allFixedEventDefinitions.Contains(incomingEvent) && !additionalEventDefData.ContainsKey(incomingEvent.ID))
						{
							Cat.Debug.LogWarning($"Event {incomingEvent.name} not in the additionalEventDefData! Is it loaded by this expansion? We add it now.");
							additionalEventDefData.Add(incomingEvent.ID, new EventDefinition.SaveData());
						}

						incomingEventLogic = PrepareEvent(incomingEvent);

						// In case visuals weren't defined correctly
						if (incomingEventLogic == null && GConfig.I.FizzledEventsFallbackIntoRealEvents)
						{
							Cat.Debug.LogWarning("FIZZLING incoming event, replacing it with same strength event.");
							ep.Event = null;
							incomingEvent = ChooseNewEventForPrediction(ep);
							incomingEventLogic = PrepareEvent(incomingEvent);
						}

						// Fallback chain when preparation fails. With
						// FizzledEventsFallbackIntoRealEvents it tries another event for the same
						// prediction, then PrepareFallbackEvent1, then PrepareFallbackEvent2.
						// Without that flag it uses a stub of the same main class and nature. The
						// prediction is then pointed at the replacement event.
						if (incomingEventLogic == null)
						{
							Cat.Debug.LogWarning("FIZZLING incoming event, replacing it with fallback.");

							if (GConfig.I.FizzledEventsFallbackIntoRealEvents)
							{
								incomingEvent = PrepareFallbackEvent1(incomingEvent);
							}
							else
							{
								incomingEvent = PrepareStubEvent(incomingEvent.GetMainClass(), incomingEvent.Nature);
							}
							incomingEventLogic = PrepareEvent(incomingEvent);

							if (GConfig.I.FizzledEventsFallbackIntoRealEvents && incomingEventLogic == null)
							{
								incomingEvent = PrepareFallbackEvent2(incomingEvent);
								incomingEventLogic = PrepareEvent(incomingEvent);
							}
							nextStartPrediction.Event = incomingEvent;
						}

						// Tags and the event are recorded as past even when no logic could be
						// prepared.
						saveData.pastTags.AddRange(incomingEvent.CurrentTags);

						pastEventsList.Add(incomingEvent);

						// Alert anyone
						onEventIncoming.Trigger(incomingEvent);
					}

					if (SAVE_EVENTS_LOG)
					{
						file_string_daily_events += $"\nEvent: {((incomingEvent != null) ? incomingEvent.name : "None")}";
					}

					// No events have been chosen or prepared
					_hasPreparedEvent = incomingEvent != null && incomingEventLogic != null;
					if (_hasPreparedEvent)
					{
						ep.AssignLogic(incomingEventLogic);

						// A debug sequence meant to run once is dropped after its first prepared
						// event.
						if (HasSomeForcedDebugEvents() && forcedDebugEventsOnlyOnce)
							forcedDebugEvents = null;

						_anEventHasBeenSeen = true;
						Game.I.statisticsHandler.Increment(StatisticType.N_EVENTS_ARRIVED, incomingEvent.UNIQUE_ENTITY_ID);

						if (incomingEvent.AllTraits.isSet)
						{
							for (int tr = 0; tr < incomingEvent.AllTraits.r.Count; tr++)
							{
								ParameterizedTrait par = incomingEvent.AllTraits.r[tr];
								Game.I.statisticsHandler.Increment(StatisticType.N_EVENTS_ARRIVED_BY_TAG, (par.trait as EventTrait).UNIQUE_ENTITY_ID);
							}
						}

						// Each scale named in the event's conditions is marked as having triggered
						// a seen event, but only for scale IDs already in the dictionary; unknown
						// scales are not added.
						for (int con = 0; con < incomingEvent.scaleConditions.Count; con++)
						{
							ScaleCondition condition = incomingEvent.scaleConditions[con];
							Cat.Debug.Assert(condition.scale != null, $"Condition scale is null!");
							if (_anEventTriggeredByScaleHasBeenSeen.ContainsKey(condition.scale.ID) &&
								!_anEventTriggeredByScaleHasBeenSeen[condition.scale.ID])
							{
								_anEventTriggeredByScaleHasBeenSeen[condition.scale.ID] = true;
							}
						}

						todayEvent = incomingEvent;
						todayEvents.Add(incomingEvent);
					}
				}
			}

			// Only one prediction moves from the queue to the active list per call, even when
			// several triggered.
			if (nextStartPrediction != null)
			{
				justPassedPrediction = nextStartPrediction;
				justPassedPredictions.Clear();
				justPassedPredictions.Add(nextStartPrediction);

				// When the event prediction fires, we don't need to check it any more
				nextPredictionsList.Remove(nextStartPrediction);
				AddToActivePredictions(justPassedPrediction);

				DLog($"Predictions {justPassedPredictions.Select(x => x.GetAvailableName()).ToJoinedString()} dequeued!");
			}
		}
	}

	private void AddToActivePredictions(EventPrediction eventPrediction)
	{
		// Keeps the active flag in save data in step with membership in activePredictionsList.
		activePredictionsList.Add(eventPrediction);
		eventPrediction.saveData.active = true;
	}

	public EventLogic ForceEventExecution(EventDefinition e, bool animated = true)
	{
		// Returns the prepared logic, or null when PrepareEvent fails, in which case no execution
		// coroutine starts.
		EventLogic evLogic = PrepareEvent(e);
		if (evLogic != null)
		{
			StartCoroutine(StartExecutionEventCO(evLogic, animated));
		}

		return evLogic;
	}

	public void ForceWeatherEventWithPrediction(EventDefinition ev, int day)
	{
		// Runs the weather event at once and creates a matching destiny prediction. That
		// prediction is already active, fulfilled, dated to the given day and linked to the logic,
		// so its GUI entry can be shown as revealed.
		EventLogic logic = ForceEventExecution(ev, true);
		currentWeatherEventLogic = logic;

		EventPrediction ep = new EventPrediction(0, ev, PredictionType.Destiny);
		ep.InitDestiny();
		ep.DefineDestiny();
		AddToActivePredictions(ep);

		IUIPrediction newUI = Game.I.uiPredictionList.ForceInsertNewEventPrediction(ep);
		ep.SetFulfilled();
		ep.dayOfArrival = day;
		ep.AssignLogic(logic);

		// The Contains check keeps the same logic from being listed twice.
		if (!currentActiveEventLogics.Contains(logic))
			currentActiveEventLogics.Add(logic);

		if (newUI != null)
		{
			newUI.ForceHasRevealed();
		}
	}
}
