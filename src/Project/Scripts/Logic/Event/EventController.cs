/*
 * Central controller for game events: it loads event definitions and classes, keeps the queues of
 * upcoming, visible and past predictions along with the active event logics, and resets or
 * rebuilds that state for a new game. The static LoadDataCO must fill the shared trait and class
 * lists before Initialise runs, because Initialise builds the class dictionary from them.
 * Initialise then creates the lists and chooser, loads definitions unless loading is asynchronous,
 * and subscribes to the new-day callback. Clear wipes per-game state and rebuilds the
 * per-definition save data, and NewGameReinit reloads definitions so that chain locks apply.
 * Season visions are generated into the prediction queue from the year's season sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Random = UnityEngine.Random;
#pragma warning disable 0618
public partial class EventController:MonoBehaviour, IClearable, ISaveable
{
	[Header("Config")]
	public bool FasterEventsAfterFirstTime;
	[Header("Test")]
	public bool useTestEvents;
	public List<EventDefinition> testEventsList;
	/// <summary>
	/// Position in forcedDebugEvents; it is reset to zero in Initialise when testing values are
	/// allowed.
	/// </summary>
	int forcedDebugEventSequentialIndex;
	EventDefinition[] forcedDebugEvents=null;
	EventDefinition[] forcedDebugPredictionEvents=null;
	/// <summary>
	/// Starts at -1 because NextDebugPrediction increments it before reading, so the first forced
	/// prediction read is at index 0.
	/// </summary>
	int forcedDebugPredictionEventsSequentialIndex=-1;
	EventPrediction nextForcedDebugPrediction;
	public bool useForcedEventNature;
	public bool useForcedEventLucky;
	public EventNature forcedEventNature;

	[Header("Initial Events")]
	public List<EventDefinition> initialAlreadyActiveEvents;
	public List<InitialPrediction> initialPredictionsSequence;
	int allEventsTestIndex;

	[Header("Options")]
	public int TooCloseOmensDelta=5;


	[Header("References")]
	public PseudoRandomizer luckyPseudoRandomizer;   //Manages random change to have good nature events
	/// <summary>
	/// Static, so it is shared by every controller and filled once by LoadDataCO.
	/// </summary>
	static List<EventTrait> allEventTraits;
	List<EventDefinition> allEventDefinitions; //All Prediction Events
	List<EventDefinition> allFixedEventDefinitions; //All Fixed Events
	EventPrediction forcedNextPrediction;
	EventDefinition forcedNextEvent;
	public EventDefinition stubEvent;
	CRandom cRandom;
	public ApocalypseController apocalypseController;
	ScalesHandler scalesHandler;
	[HideInInspector]
	public EventClassChooser eventClassChooser; //Manages how event class are chosen
	/// <summary>
	/// Static list of all classes, filled by LoadDataCO; CreateEventClassesDictionary and Clear
	/// both iterate it, so it must be loaded first.
	/// </summary>
	static List<EventClass> eventClassesList;
	/// <summary>
	/// Subset of eventClassesList that excludes fixed and informational classes, built in
	/// CreateEventClassesDictionary.
	/// </summary>
	List<EventClass> gameplayClassesList;
	/// <summary>
	/// Keyed by class name; if two classes share a name, the later one in eventClassesList replaces
	/// the earlier.
	/// </summary>
	Dictionary<string, EventClass> allEventClassesDict;
	RandomPool<EventNature> naturesRandomPool;
	public EventClass SerenityClass;
	public EventClass HeatClass;
	public EventClass ColdClass;
	ArrivedEventUI arrivedEventGUI;
	UIPredictionsList predictionsListGUI;
	public TriggeredInstructionMessage prophecyVisionInstruction;
	public int initialEventsSequenceIndex;

	public int nMissedEventPredictions;      //Missed the prediction before passing current active event

	List<EventLogic> currentActiveEventLogics;        //Current event running
	public List<EventPrediction> nextPredictionsList;         //Next upcoming predictions
	public List<EventPrediction> activePredictionsList;       //Visions currently visible
	public List<EventPrediction> pastPredictionsList;       //Visions already witnessed
	public List<EventDefinition> pastEventsList;

	public EventLogic latestArrivedEventLogic;
	public EventLogic currentMinorEventLogic;
	public EventLogic currentWeatherEventLogic;
	public EventLogic currentSeasonEventLogic;
	public Dictionary<int, bool> blockedEventTraits;
	public int latestRolledThreatDelta;
	[NonSerialized]
	public EventLogic incomingEventLogic;
	[NonSerialized]
	public EventPrediction incomingPrediction;
	public int incomingPredictionSeqIndex;
	[NonSerialized]
	public EventPrediction justPassedPrediction;
	[NonSerialized]public  EventPrediction forcedIncomingPrediction;
	EventDefinition todayEvent;				//Today's event
	bool _hasPreparedEvent;
	public string executionIssues;
#pragma warning disable
	StreamWriter file;

	public Action<EventDefinition> onEventIncoming;

	public bool IsChoosing { get; set; }


	#region LogicArtifacts
#pragma warning restore
	/// <summary>
	/// Turn offset of the apocalypse season, recorded by GenerateSeasonVisions instead of queuing a
	/// prediction for it.
	/// </summary>
	int tmp_apocBossEventDay;
	#endregion


	#region PreArrivalEditors
	public EventPrediction visionChosenPrediction;
	#endregion



	public bool _theOracleHasAppeared;
	public bool _anEventHasBeenSeen;
	public Dictionary<int, bool> _anEventTriggeredByScaleHasBeenSeen;
	public Dictionary<int, bool> _eventOfClassWitnessed;
	public List<int> _eventOfSeverityWitnessed;


	/// <summary>
	/// Per-definition runtime flags, keyed by event ID; SetRelativeChainLocked and
	/// SetRelativeChainUnlocked log an error when an ID has no entry.
	/// </summary>
	public Dictionary<int, EventDefinition.SaveData> additionalEventDefData;

	public int nPapableEvents;
	public EventChoiceFilters EventChoiceFilters;
	int forcedStrength;
	[NonSerialized]
	public string CompleteChoiceStatus;
	[NonSerialized]
	public string CompleteChoices;
	Ref<UIArrivedEventDetails> _arrivedEventDetails;
	public string testingString;

	[Header("Event Choice Test")]
	public bool UseForcedClass;
	public EventClass ForcedClass;
	public bool UseForcedNature;
	public EventNature ForcedNature;
	public PredictionType ForcedPredictionType;
	public int ForcedStrengthMod;
	public EventDefinition ForcedPreviousEvent;
	public bool UseForcedThreatAndDanger;
	public bool SimulatingFutureEvent;
	public static int currentEventEffectIndex;

	public ISaveData SaveData => saveData;

	public static EventController Instance
	{
		get
		{
			// Uses the game's reference once the game is ready; before that it falls back to a
			// scene search for the component.
			if (Game.Ready) return Game.I.eventController;
			return FindObjectOfType<EventController>();
		}
	}

	public bool HasContinuousExecutionEvents()
	{
		// Returns true as soon as one active logic reports continuous execution, and false for an
		// empty list.
		for (var i = 0; i < currentActiveEventLogics.Count; i++)
		{
			EventLogic evL = currentActiveEventLogics[i];
			if (evL.HasContinuousExecutionEvents())
				return true;
		}

		return false;
	}

	public bool HasActiveEvents()
	{
		return currentActiveEventLogics.Count > 0;
	}
	public List<EventLogic> GetCurrentActiveEventLogics()
	{
		return currentActiveEventLogics;
	}

	public List<EventPrediction> GetAllPredictionsInQueue()
	{
		return nextPredictionsList;
	}

	public List<EventClass> GetAllEventClasses()
	{
		return eventClassesList;
	}

	public EventClass GetClassByName(string name)
	{
		return allEventClassesDict.SafeGet( name);
	}
	public EventClass GetClassByID(int id)
	{
		// Linear search; returns null when no class has the ID.
		return GetAllEventClasses().FirstOrDefault( x=> x.ID == id );
	}

	/// <summary>
	/// Searches standard definitions before fixed ones, so if an ID appears in both, the standard
	/// definition wins; returns null when neither list has it.
	/// </summary>
	public EventDefinition GetEventByID(int ID)
	{
		EventDefinition event_ = null;

		//Check first inside the standard events
		foreach (var evD in allEventDefinitions)
		{
			if (evD.ID == ID)
			{
				event_ = evD;
				break;
			}
		}

		if (event_ == null)
		{
			//Then check inside the fixed events
			foreach (var evD in allFixedEventDefinitions)
			{
				if (evD.ID == ID)
				{
					event_ = evD;
					break;
				}
			}
		}

		return event_;
	}

	/// <summary>
	/// Same lookup order as GetEventByID but matched on the asset name, compared with ordinal
	/// string equality.
	/// </summary>
	public EventDefinition GetEventByName(string name)
	{
		EventDefinition event_ = null;

		//Check first inside the standard events
		foreach (var evD in allEventDefinitions)
		{
			if (evD.name == name)
			{
				event_ = evD;
				break;
			}
		}

		if (event_ == null)
		{
			//Then check inside the fixed events
			foreach (var evD in allFixedEventDefinitions)
			{
				if (evD.name == name)
				{
					event_ = evD;
					break;
				}
			}
		}
		return event_;
	}

	public List<EventDefinition> GetAllEventDefinitions_FixedToo(bool noAlloc = false)
	{
		if (noAlloc)
		{
			// The cache is filled only while it is empty, so later calls return the same list
			// instance as it stood, and any caller's changes to it persist.
			if (AllEventDefinitionsCache.IsEmpty())
			{
				var evs = GetAllEventDefinitions();
				if (evs != null) AllEventDefinitionsCache.AddRange(evs);
				var fixedEvs = GetAllFixedEventDefinitions();
				if (fixedEvs != null) AllEventDefinitionsCache.AddRange(fixedEvs);
			}
			return AllEventDefinitionsCache;
		}
		else
		{
			// Without noAlloc, a fresh list is built each call: standard definitions first, then
			// fixed ones, skipping either when it is null.
			List<EventDefinition> allC=new List<EventDefinition>() ;
			var evs = GetAllEventDefinitions();
			if (evs != null) allC.AddRange(evs);
			var fixedEvs = GetAllFixedEventDefinitions();
			if (fixedEvs != null) allC.AddRange(fixedEvs);
			return allC;
		}
	}

	public List<EventDefinition> GetAllEventDefinitions()
	{
		return allEventDefinitions;
	}

	public List<EventDefinition> GetAllFixedEventDefinitions()
	{
		return allFixedEventDefinitions;
	}

	public EventDefinition GetTodayEvent()
	{
		return todayEvent;
	}

	public bool CanSeeProphecy
	{
		get
		{
			// The Santa elder grants sight unconditionally; otherwise any one of the tutorial,
			// cutscene, config or prediction flags is enough.
			if (Game.ElderH.IsCurrent(ElderID.Santa)) return true;
			return Game.I.tutorialController.TutorialCanSeeEvents || Game.I.GameCutscenesHandler.SawApocalypseCutscene || TConfig.I.ForceShowBalances
			       || PredictionsAreEnabled(TurnType.DevAssert);
		}
	}

	public static float EFFECT_POWER_MULTIPLIER_GOOD
	{
		get
		{
			// Example: a base multiplier of 1.2 with a global trait value of 0.25 gives 1.2 × 1.25
			// = 1.5.
			float multiplier = GConfig.I.EffectMultiplier_Good
			     *(1+ GTH.ValueFromGlobalTrait( ParametericLogicID.EffectPower_Good ));
			return multiplier;
		}
	}
	public static float EFFECT_POWER_MULTIPLIER_BAD
	{
		get
		{
			float badMod = GTH.ValueFromGlobalTrait( ParametericLogicID.EffectPower_Bad );
			// Any negative trait value is replaced by -100/200 = -0.5, so a negative modifier
			// always halves the base multiplier, whatever its size.
			if (badMod < 0) badMod = -100 / 200f;
			float multiplier = GConfig.I.EffectMultiplier_Bad
			     *(1+badMod);
			return multiplier;
		}
	}
	public static float EFFECT_POWER_MULTIPLIER_MINI => GConfig.I.EffectMultiplier_Mini
	                                                  *(1+ GTH.ValueFromGlobalTrait( ParametericLogicID.EffectPower_Mini ));

	public void SetRelativeChainUnlocked(EventDefinition e)
	{
		// Definitions outside the active expansions are ignored without logging.
		if (!e.MatchesExpansions) return;
		DLog( $"Event {e.name} set Relative-Chain-Unlocked & HOT");
		if (additionalEventDefData.TryGetValue(e.ID, out var d))
		{
			d.SetRelativeChainUnlocked();
			d.SetHot();
		}
		else Cat.Debug.LogError( "Could not find additional event save data for "+ e.name);
	}

	public void SetRelativeChainLocked(EventDefinition e)
	{
		if (additionalEventDefData.TryGetValue(e.ID, out var d)) d.SetRelativeChainLocked();
		else Cat.Debug.LogError( "Could not find additional event save data for "+ e.name);

	}


	/// <summary>
	/// Coroutine version of definition loading, which shows loading messages only when the loader's
	/// display is set.
	/// </summary>
	public IEnumerator LoadAvailableEventDefinitionsCO(bool initialisation=false)
	{
		var gameLoader = GameLoader.I;
		if(gameLoader.isSet)gameLoader.r.SetLoadingMessage(Cat.Localization.LocalizationEngine.GetText("loading_events" )   );
		if (useTestEvents)
		{
			// In test mode the controller uses the inspector list itself, not a copy.
			allEventDefinitions = testEventsList;
		}
		else
		{
			if (allEventDefinitions == null) allEventDefinitions = new List<EventDefinition>();

			if (!USE_SHARED_LOADING)
			{
				yield return DataLoader.LoadAllEventDefinitionsCO(allEventDefinitions );
			}
			else
			{
				// Shared loading fills the all-expansions list, then copies only the definitions
				// that match the enabled expansions.
				yield return DataLoader.LoadAllEventDefinitionsCO(allEventDefinitions_AllExpansions,  true);
				foreach (EventDefinition e in allEventDefinitions_AllExpansions)
				{
					if (e.MatchesExpansions) allEventDefinitions.Add(e);
				}
			}
		}
		if(gameLoader.isSet)gameLoader.r.SetLoadingMessage(Cat.Localization.LocalizationEngine.GetText("loading_more_evil_events" )   );

		if (allFixedEventDefinitions == null) allFixedEventDefinitions = new List<EventDefinition>();

		if (!USE_SHARED_LOADING)
		{
			yield return DataLoader.LoadAllFixedEventDefinitionsCO(allFixedEventDefinitions);
		}
		else
		{
			yield return DataLoader.LoadAllFixedEventDefinitionsCO(allFixedEventDefinitions_AllExpansions, true);
			foreach (EventDefinition e in allFixedEventDefinitions_AllExpansions)
			{
				if (e.MatchesExpansions) allFixedEventDefinitions.Add(e);
			}
		}

		// Runs after both the standard and fixed lists are populated, because it filters and
		// indexes the standard list.
		PostEventDefsLoad(initialisation );
	}

	public void LoadAvailableEventDefinitions(bool initialisation=false)
	{
		if (useTestEvents)
		{
			allEventDefinitions = testEventsList;
		}
		else
		{
			// The synchronous path replaces both lists with newly loaded ones instead of appending
			// to them.
			allEventDefinitions = DataLoader.LoadAllEventDefinitions();
		}

		allFixedEventDefinitions = DataLoader.LoadAllFixedEventDefinitions();
		PostEventDefsLoad(initialisation );
	}

	void PostEventDefsLoad(bool initialisation)
	{
		for (int i = 0; i < allEventDefinitions.Count; i++)
		{
			EventDefinition e = allEventDefinitions[i];
			// Each classless definition is logged before the RemoveAll below drops it, so none of
			// them reaches class-based selection.
			if (e.classes.Count == 0)
			{
				Cat.Debug.LogError("NO CLASS FOR EVENT " + e.name);
			}
		}

		allEventDefinitions.RemoveAll(x=>x.classes.Count==0);

		// Chain locks are applied only on reloads; they need additionalEventDefData entries
		// created by an earlier initialising load or by Clear, otherwise SetRelativeChainLocked
		// logs errors.
		if (!initialisation)
		{
			for (int i = 0; i < allEventDefinitions.Count; i++)
			{
				EventDefinition e = allEventDefinitions[i];
				if (e.StartRelativeChainLocked) SetRelativeChainLocked(e);
			}
		}

		if (initialisation)
		{
			// On initialisation the save-data dictionary is rebuilt from scratch, with one empty
			// entry per remaining standard definition; fixed definitions get none.
			additionalEventDefData = new Dictionary<int, EventDefinition.SaveData>();
			for (int i = 0; i < allEventDefinitions.Count; i++)
			{
				EventDefinition e = allEventDefinitions[i];

				additionalEventDefData[e.ID] = new EventDefinition.SaveData();
			}
		}
	}

	public  List<EventTrait> GetAllEventTraits()
	{
		return allEventTraits;
	}

	public static IEnumerator LoadDataCO()
	{
		// The pointer object lets the coroutine hand back the loaded list, since an iterator
		// cannot have out parameters.
		var ptr = new Pointer<List<EventTrait>>();
		yield return DataLoader.LoadAllEventTraitCO(ptr);
		allEventTraits = ptr.reference;


		var ptrEc = new Pointer<List<EventClass>>();
		yield return DataLoader.LoadAllEventClassesCO(ptrEc);
		eventClassesList = ptrEc.reference;
	}

	bool forcedDebugEventsOnlyOnce => TConfig.I.forcedEventOnlyOnce;

	public EventPrediction NextBossPred
	{
		get
		{
			for (int i = 0; i < nextPredictionsList.Count; i++)
			{
				EventPrediction p = nextPredictionsList[i];
				// Returns the first boss prediction in queue order that has not yet passed, or
				// null.
				if (p.Boss && !p.IsPassed()) return p;
			}

			return null;
		}
	}

	/// <summary>
	/// Lazily yields upcoming, then visible, then past predictions; past ones without an event
	/// class are skipped.
	/// </summary>
	public IEnumerable<EventPrediction> AllPredictions
	{
		get
		{
			for (int i = 0; i < nextPredictionsList.Count; i++)
			{
				EventPrediction p = nextPredictionsList[i];
				yield return p;
			}
			for (int i = 0; i < activePredictionsList.Count; i++)
			{
				EventPrediction p = activePredictionsList[i];
				yield return p;
			}
			for (int i = 0; i < pastPredictionsList.Count; i++)
			{
				EventPrediction p = pastPredictionsList[i];
				if (p.eventClass!=null)yield return p;
			}
		}
	}

	public void Initialise(CRandom _cRandom, ScalesHandler _scalesHandler, ArrivedEventUI _eventGui = null,
		UIPredictionsList predictionsListGui = null,bool testing=false)
	{
		cRandom = _cRandom;
		arrivedEventGUI = _eventGui;
		predictionsListGUI = predictionsListGui;
		scalesHandler = _scalesHandler;

		// The lucky randomizer is recreated on every Initialise, seeded with the configured
		// good-event chance.
		luckyPseudoRandomizer = new PseudoRandomizer(GConfig.I.EventGoodChance);

		// Forced debug sequences are read from the testing config only when testing values are
		// allowed; otherwise they stay null.
		if (TConfig.I.allowTestingValues)
		{
			//DEBUG FORCED EVENT
			forcedDebugEventSequentialIndex = 0;
			forcedDebugEvents = TConfig.I.forcedDirectEvents;
			forcedDebugPredictionEvents = TConfig.I.forcedPredictionEvents;
			forcedDebugPredictionEventsSequentialIndex = -1;
		}

		currentActiveEventLogics = new List<EventLogic>();
		nextPredictionsList = new List<EventPrediction>();
		activePredictionsList=new List<EventPrediction>();
		pastPredictionsList=new List<EventPrediction>();
		pastEventsList = new List<EventDefinition>();
		// The chooser must exist before CreateEventClassesDictionary, which passes it the gameplay
		// classes.
		eventClassChooser = new EventClassChooser(cRandom);
		CreateEventClassesDictionary();

		// With asynchronous loading, definitions are expected to come from
		// LoadAvailableEventDefinitionsCO instead.
		if (!Game.LOAD_ASYNCH_AWAKE)
		{
			LoadAvailableEventDefinitions( true );
		}

		blockedEventTraits=new Dictionary<int,bool>();
		apocalypseController = gameObject.GetComponent<ApocalypseController>();
		if (apocalypseController)
		{
			apocalypseController.Initialise();
		}

		// Subscribes StartNewDay to the game's new-day event only when a game instance exists.
		if (Game.I) Game.I.onStartNewDay += StartNewDay;
	}


	private EventPrediction NextDebugPrediction()
	{
		EventPrediction ePFirst = null;
		if (forcedDebugPredictionEvents != null)
		{
			// Each call advances one step; once the last forced event has been returned, every
			// later call returns null.
			if (forcedDebugPredictionEventsSequentialIndex < forcedDebugPredictionEvents.Length - 1)
			{
				forcedDebugPredictionEventsSequentialIndex++;
				ePFirst = new EventPrediction(2, forcedDebugPredictionEvents[forcedDebugPredictionEventsSequentialIndex], PredictionType.Risk);
				Cat.Debug.Log("Next forced prediction: " + ePFirst.GetAvailableName());
			}
		}

		return ePFirst;
	}

	/// <summary>
	/// Debug simulation that samples the class, nature and chosen event every 20 days; for example,
	/// 100 target days samples days 1, 21, 41, 61 and 81.
	/// </summary>
	void TestChances()
	{
		int days = GConfig.I.TargetEndGameDays_BeforeApocalypse;
		int skip = 20;
		var str = "Event Chances:\n";
		var str_res = "Simulation Result:\n";
		int evC = 0;
		for (int day = 1; day < days; day += skip)
		{
			// Overwrites the global current day, and that value stays set after the loop ends.
			Game.CurrentDay = day; //to generate correct chance
			bool omensDue = false; EventClass evC_rnd; bool heat;

			eventClassChooser.ChoosePredictionEventClass(out omensDue, out evC_rnd, out heat);
			EventNature forcedNature = ChooseRndPredictionEventNature(evC_rnd);
			// Asks for one event and takes the first result; the literal flags and count shape
			// this sampling call.
			EventDefinition ev = ChooseNewEvents(evC_rnd, forcedNature, false, false, false, null, true, 1, "")[0];


			str_res += $"{day}: incoming? {omensDue} Class {evC_rnd} Nature {ev.Nature}\n";

			if (ev.Nature == EventNature.Lucky) evC += 1;
			float valP = GConfig.I.EventGoodChance;

			string scaleStr = "\n Scale chances ---> ";
			foreach (EventClass sc in eventClassesList)
			{
				scaleStr +=
					$"{sc.name}: {(int) (PConfig.I.GetEventClassChance(sc) * 100)}  ";
			}

			scaleStr += "\n Scale targets ---> ";
			foreach (ScaleDefinition sc in scalesHandler.GameplayScales)
			{
				scaleStr += sc.name + ": " + scalesHandler.GetScaleTargetValue(sc).ToString("F1") + "  ";
			}

			scaleStr += "\n Event chosen: " + ev.name;
			str += $"{day}: Good {valP}{scaleStr}\n";
		}

		Cat.Debug.Log(str);
		Cat.Debug.Log(str_res);
	}

	void CreateEventClassesDictionary()
	{
		allEventClassesDict = new Dictionary<string, EventClass>();
		List<EventClass> gamePlayEvClasses = new List<EventClass>();
		for (int i = 0; i < eventClassesList.Count; i++)
		{
			EventClass c = eventClassesList[i];
			allEventClassesDict[c.name] = c;
			// Fixed and informational classes stay reachable by name but are kept out of gameplay
			// choice.
			if (!c.isFixed && !c.isInformational) gamePlayEvClasses.Add(c);
		}

		eventClassChooser.SetEventClassesList(gamePlayEvClasses);
		gameplayClassesList = gamePlayEvClasses;
	}

	/// <summary>
	/// NEW GAME
	/// </summary>
	public void Clear()
	{
		// With events disabled, none of the state below is reset.
		if (!GConfig.I.EnabledEvents)
			return;

		ClearAllEvents();

		initialEventsSequenceIndex = 0;
		nMissedEventPredictions = 0;
		IsChoosing = false;
		currentActiveEventLogics.Clear();
		nextPredictionsList.Clear();
		pastEventsList.Clear();
		exclusiveTagsList.Clear();
		// Save-side hidden exclusive tags are cleared here, although saveData is replaced at the
		// end anyway.
		saveData.hiddenExclTagsList.Clear();
		justPassedPrediction = null;
		latestArrivedEventLogic = null;
		currentWeatherEventLogic = null;
		currentSeasonEventLogic = null;
		blockedEventTraits.Clear();
		eventClassChooser.ResetState();
		EventChoiceFilters = GConfig.I.DefaultEventFilters;
		_anEventHasBeenSeen = false;
		_theOracleHasAppeared = false;
		List<ScaleDefinition> scales = scalesHandler.GameplayScales;
		// Rebuilt with a false entry for every gameplay scale, so that later lookups by scale ID
		// find a key.
		_anEventTriggeredByScaleHasBeenSeen = new Dictionary<int, bool>();
		for (var i = 0; i < scales.Count; i++)
		{
			ScaleDefinition def = scales[i];
			 _anEventTriggeredByScaleHasBeenSeen[def.ID] = false;
		}

		_eventOfClassWitnessed = new Dictionary<int, bool>();
		for (var i = 0; i < eventClassesList.Count; i++)
		{
			EventClass c = eventClassesList[i];
			_eventOfClassWitnessed[c.ID] = false;
		}

		_eventOfSeverityWitnessed = new List<int>();

		// Every standard definition gets fresh save data, discarding chain-lock and hot flags from
		// the previous game.
		additionalEventDefData.Clear();
		for (var i = 0; i < allEventDefinitions.Count; i++)
		{
			EventDefinition e = allEventDefinitions[i];
			additionalEventDefData[e.ID] = new EventDefinition.SaveData();
		}

		todayEvent = null;
		_hasPreparedEvent = false;
		incomingEventLogic = null;
		apocalypseController.Clear();
		// Assigned last, so the clearing of saveData's tag list above acts on the old object.
		saveData = new EventControllerSaveData();
	}

	/// <summary>
	/// Re-initialise later when OUTSIDE MAINMENU
	/// </summary>
	public void NewGameReinit()
	{
		if (!GConfig.I.EnabledEvents)
			return;
		// A non-initialising load, so definitions marked StartRelativeChainLocked are locked again
		// against the data Clear created.
		LoadAvailableEventDefinitions(  );

		initialEventsSequenceIndex = 0;
		if (!GConfig.I.UseForcedEventSequence)
		{
			// Without a forced sequence, the configured initial predictions are discarded for this
			// game.
			initialPredictionsSequence.Clear();
		}
	}

	void GenerateInitialVisions()
	{
		// Season visions are queued before destiny visions when seasons are predicted from the
		// start.
		if (GConfig.I.SeasonsPredictedFromTheStart)
		{
			GenerateSeasonVisions();
		}
		GenerateDestinyVisions();
	}

	void GenerateSeasonVisions()
	{
		// Starts before day zero by the configured offset; each enabled non-apocalypse period then
		// advances it by its turn count.
		int nextDay = -GConfig.I.FirstSeasonDayOffset;
		for (int i = 0; i < YearController.I.SeasonSequence.Periods.Length; i++)
		{
			SeasonPeriod sp = YearController.I.SeasonSequence.Periods[i];
			// Disabled periods neither queue a prediction nor advance nextDay.
			if (sp.Disabled)
			{
				continue;
			}
			// The class follows the previous period's temperature; the first period uses its own
			// index, because Max clamps i - 1 to 0.
			EventClass eventClass = YearController.I.SeasonSequence.Periods[Mathf.Max(0, i - 1)].IsHot
				? HeatClass
				: ColdClass;

			int arrivalTimeRaw = nextDay;
			// Converts the game day into turns from the start; for example, with offset 0 and
			// StartDay 0 the first period gives -1 and is skipped, and after a 10-turn period the
			// next arrives in 9.
			int arrivalTime = (arrivalTimeRaw) - (TConfig.I.StartDay + 1);
			if (sp.Season == Season.APOCALYPSE)
			{
				// The apocalypse period only records its turn and does not advance nextDay.
				tmp_apocBossEventDay = arrivalTime;
			}
			else
			{
				// Periods whose arrival is at or before the current turn are not queued, but their
				// length still counts toward later arrivals.
				if (arrivalTime > 0)
				{
					PredictionType pt = PredictionType.Destiny;
					EventNature forcedNature = EventNature.Season;
					EventPrediction pred1 = new EventPrediction(arrivalTime, eventClass, forcedNature, pt);
					if (LOG_START_VISIONS)
						Cat.Debug.LogWarning(
							$"Added SEASON-{forcedNature.ToString().ToUpper()} at day {arrivalTimeRaw} (in {arrivalTime} turns): {pred1}");
					pred1.InitDestiny();
					if (SeasonsArePreDefined)
					{
						// Predefined seasons get their concrete event chosen now instead of on
						// arrival.
						pred1.Event = ChooseNewEventForPrediction(pred1);
					}

					AddToPredictionQueue(pred1);
					//RESET after predefining still
					if (SeasonsHaveFixedRisksAfter)
					{
						// The follow-up risk comes a fixed number of turns after the season, with
						// heat or cold read from the season active on that turn.
						int dayOfNextRisk = arrivalTime + GConfig.I.ChainPredictionTurns_Seasons;
						EventClass seasonRiskClass =
							YearController.I.IsHotSeasonAt(dayOfNextRisk) ? HeatClass : ColdClass;
						pred1 = new EventPrediction(dayOfNextRisk, seasonRiskClass, EventNature.ToBe, pt);
						if (LOG_START_VISIONS) 
							Cat.Debug.LogWarning(
								$"Added RISK SEASON at day {pred1.PredictedArrivalTurn} (in {dayOfNextRisk} turns): {pred1}");
						pred1.InitDestiny();
						AddToPredictionQueue(pred1);
					}
				}

				nextDay += sp.ActualTurns;
			}
		}
	}
}
