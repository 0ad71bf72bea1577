/*
 * Snapshots the event controller's state into plain fields, writes it to save storage through SS,
 * then reads it back and rebuilds the controller. Saving runs SetValues on the live controller and
 * then Save. Loading runs Load and then the GetValues coroutine. Load writes into the controller's
 * save data, so the controller reference must already be set by SetValues or Connect. Predictions
 * are stored one entry per key, built from a list letter and an index, and each list's count is
 * stored first so Load can size its arrays. When events are disabled in GConfig, SetValues,
 * GetValues, Save, Load and ToString all return at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventControllerData : AbstractSaveData
{
	// Post process before deserialization
	/////////////////////////////////////////////////////////
	int initialEventsSequenceIndex;

	// Missed event predictions. Used to increase priority of this event forecast
	int nMissedEventPredictions;

	// Previous past forecasts - to be skiped for future events
	int nQueuePredictions;
	/// <summary>
	/// Filled by SetValues or Load with one entry per queued prediction. Save iterates it, so it
	/// must be filled before Save runs.
	/// </summary>
	EventPredictionData[] predictionsQueueData;

	// Active forecasts that have already arrived and awaiting for departure
	int nActivePredictions;
	EventPredictionData[] predictionsActiveData;

	// Past forecasts that have already been departed
	int nPastPredictions;
	EventPredictionData[] predictionsPastData;

	// Event traits that were blocked by some previous event (usually for 1 cycle period)
	// They will be filtered out for the next event forecast
	SavedDict<int, bool> blockedEventTraits;

	SavedList<string> pastEventsList;	//deprecated
	/// <summary>
	/// Past events stored by definition ID. GetValues reads these first and falls back to the name
	/// list only when this one is empty.
	/// </summary>
	SavedList<int> pastEventsListDEFS;

	// Current internal "hotness" of different event classes
	SavedDict<int, int> eventClassChooserHotness;

	// Flags for special events or modes of the game
	bool _anEventHasBeenSeen;
	bool _theOracleHasAppeared;
	bool _apocalypseAppeared;
	int _dayOfArrival;

	// Flags for triggered by major events
	SavedDict<int, bool> _anEventTriggeredByScaleHasBeenSeen;

	// Flags for the quest "Appraise the event of all the classes in the game"
	SavedDict<int, bool> _eventOfClassWitnessed;
	SavedList<int> _eventOfSeverityWitnessed;

	// Additional event definitions data
	SavedDict<int, EventDefinition.SaveData> additionalEventDefData;

	// "Lucky" randomizer data
	int _goodRandomizerData;
	/////////////////////////////////////////////////////////

	EventController eventController;

	EventControllerSerializedData _serializedData = new EventControllerSerializedData();


	/// <summary>
	/// Each saved collection gets its own storage key, and Save and Load go through those keys, so
	/// changing one stops existing data from being found.
	/// </summary>
	public EventControllerData()
	{
		blockedEventTraits = new SavedDict<int, bool>("evbet", true);
		pastEventsList = new SavedList<string>("evpel");
		pastEventsListDEFS = new SavedList<int>("evpel_defs");
		eventClassChooserHotness = new SavedDict<int, int>("evcch", true);
		_anEventTriggeredByScaleHasBeenSeen = new SavedDict<int, bool>("evtr", true);
		_eventOfClassWitnessed = new SavedDict<int, bool>("evclaw", true);
		_eventOfSeverityWitnessed = new SavedList<int>("evsevw");
		additionalEventDefData = new SavedDict<int, EventDefinition.SaveData>("evaad", true);
	}

	/// <summary>
	/// Copies the live controller into this object before Save. Each of the three prediction lists
	/// becomes an array of EventPredictionData keyed by the letter q, a or p plus the index, the
	/// same scheme Load rebuilds: a queue of two gives q0 and q1.
	/// </summary>
	public void SetValues(EventController controller)
	{
		if (!GConfig.I.EnabledEvents)
			return;

		eventController = controller;

		this.initialEventsSequenceIndex = controller.initialEventsSequenceIndex;
		this.nMissedEventPredictions = controller.nMissedEventPredictions;

		List<EventPrediction> predictionQueue = controller.GetAllPredictionsInQueue();
		this.nQueuePredictions = predictionQueue.Count;
		this.predictionsQueueData = new EventPredictionData[nQueuePredictions];
		for (int i = 0; i < nQueuePredictions; i++)
		{
			this.predictionsQueueData[i] = new EventPredictionData(string.Format("q{0}", i));
			this.predictionsQueueData[i].SetValues(predictionQueue[i]);
		}

		List<EventPrediction> predictionActive = controller.activePredictionsList;
		this.nActivePredictions = predictionActive.Count;
		this.predictionsActiveData = new EventPredictionData[nActivePredictions];
		for (int i = 0; i < nActivePredictions; i++)
		{
			this.predictionsActiveData[i] = new EventPredictionData(string.Format("a{0}", i));
			this.predictionsActiveData[i].SetValues(predictionActive[i]);
		}

		List<EventPrediction> predictionsPast = controller.pastPredictionsList;
		this.nPastPredictions = predictionsPast.Count;
		this.predictionsPastData = new EventPredictionData[nPastPredictions];
		for (int i = 0; i < nPastPredictions; i++)
		{
			this.predictionsPastData[i] = new EventPredictionData(string.Format("p{0}", i));
			this.predictionsPastData[i].SetValues(predictionsPast[i]);
		}

		blockedEventTraits.SetValues(controller.blockedEventTraits);
		eventClassChooserHotness.SetValues(controller.eventClassChooser.classHotness);

		_anEventHasBeenSeen = controller._anEventHasBeenSeen;
		_theOracleHasAppeared = controller._theOracleHasAppeared;
		// Stores whether the apocalypse has arrived, as the controller reports it. GetValues
		// writes it back straight into the apocalypse controller's Arrived flag.
		_apocalypseAppeared = controller.ApocalypseHasArrived();
		_dayOfArrival = controller.apocalypseController.DayOfArrival;
		_anEventTriggeredByScaleHasBeenSeen.SetValues(controller._anEventTriggeredByScaleHasBeenSeen);

		_eventOfClassWitnessed.SetValues(controller._eventOfClassWitnessed);
		_eventOfSeverityWitnessed.SetValues(controller._eventOfSeverityWitnessed);

		// Only the lucky randomizer's roll count is kept, and GetValues restores it with
		// SetTotalRolls.
		_goodRandomizerData = controller.luckyPseudoRandomizer.TotalRolls;

		additionalEventDefData.SetValues(controller.additionalEventDefData);

		// Null past events are dropped before their IDs are taken, so the stored ID list can be
		// shorter than the controller's past list.
		pastEventsListDEFS.SetValues(controller.GetPastEvents().Where(x=>x!=null).Select(x => x.ID).ToArray());
	}

	/// <summary>
	/// Coroutine that rebuilds the controller from the fields Load filled, in a fixed order:
	/// predictions first, then blocked traits and hotness, past events, post-load setup of the
	/// predictions, the current active logics, the flags, and last the randomizer. Inside the loops
	/// it yields a frame whenever the map controller's frame check returns true, so a large save
	/// loads over several frames.
	/// </summary>
	public IEnumerator GetValues(EventController controller)
	{
		if (!GConfig.I.EnabledEvents)
			yield break;

		var usingNewSerialization = false;

		if (usingNewSerialization)
		{
			Debug.LogError("[SERIALIZED] Overriding event controller save data from serialized data instead");
		}

		eventController = controller;

		controller.initialEventsSequenceIndex = this.initialEventsSequenceIndex;
		controller.nMissedEventPredictions = this.nMissedEventPredictions;

		for (int i = 0; i < nQueuePredictions; i++)
		{
			EventPredictionData predictionData = usingNewSerialization ? _serializedData.predictionsQueueData[i] : predictionsQueueData[i];
			EventPrediction pred = new EventPrediction();
			// The prediction is added to the queue empty and filled afterwards by GetValues, which
			// looks up its class and event and may attach an active event logic.
			controller.AddToPredictionQueue(pred, false, false, 0);
			predictionData.GetValues(pred);
			if (Game.I.mapController.CheckFrameElapsed(1.0f))
				yield return null;
		}

		for (int i = 0; i < nActivePredictions; i++)
		{
			EventPredictionData predictionData = usingNewSerialization ? _serializedData.predictionsActiveData[i] : predictionsActiveData[i];
			EventPrediction pred = new EventPrediction();
			controller.activePredictionsList.Add(pred);
			predictionData.GetValues(pred);

			// An active prediction whose logic was not rebuilt is taken back out of the list. This
			// happens, for example, when its event ID is not found or its record is not marked
			// active.
			if (pred.EventLogic == null)
			{
				Debug.LogWarning(string.Format("Could not find the event logic for active event {0}. SKIPPING IT", predictionData.saveData.eID));
				controller.activePredictionsList.Remove(pred);
			}
			if (Game.I.mapController.CheckFrameElapsed(1.0f))
				yield return null;
		}

		for (int i = 0; i < nPastPredictions; i++)
		{
			EventPredictionData predictionData = usingNewSerialization ? _serializedData.predictionsPastData[i] : predictionsPastData[i];
			EventPrediction pred = new EventPrediction();
			controller.pastPredictionsList.Add(pred);
			predictionData.GetValues(pred);
			if (Game.I.mapController.CheckFrameElapsed(1.0f))
				yield return null;
		}

		blockedEventTraits.GetValues(controller.blockedEventTraits);
		eventClassChooserHotness.GetValues(controller.eventClassChooser.classHotness);

		if (!usingNewSerialization)
		{
			pastEventsListDEFS.GetValues(out int[] defs);
			// An empty ID list means only event names were stored. The names are then resolved one
			// by one into a fresh list. Otherwise each ID is resolved and appended to the
			// controller's existing list.
			if (defs.Length == 0)
			{
				pastEventsList.GetValues(out string[] t);
				controller.pastEventsList = new List<EventDefinition>();
				foreach (var e in t)
				{
					controller.pastEventsList.Add(controller.GetEventByName(e));
				}
			}
			else
			{
				foreach (var item in defs)
				{
					controller.pastEventsList.Add(controller.GetEventByID(item));
				}
			}
		}		

		// Post-load setup runs only once all three lists have been rebuilt, over every prediction
		// the controller reports.
		foreach (var pred in controller.AllPredictions)
		{
			pred.InitPostLoad();
		}

		// The first current active logic becomes the latest arrived one. With no active logics the
		// field is left unchanged.
		if (controller.GetCurrentActiveEventLogics().Count > 0)
			controller.latestArrivedEventLogic = controller.GetCurrentActiveEventLogics()[0];

		// A logic matching several kinds fills each matching slot. If several logics share a kind,
		// the last one in the list holds both the controller slot and the UI entry.
		foreach (var logic in controller.GetCurrentActiveEventLogics())
		{		
			if (logic.GetEventDefinition().IsMinor)
			{
				controller.currentMinorEventLogic = logic;
				Game.I.uiPredictionList.SetActiveMinor(logic.Prediction);
			}
			if (logic.GetEventDefinition().IsWeather())
			{
				controller.currentWeatherEventLogic = logic;
				Game.I.uiPredictionList.SetActiveWeather(logic.Prediction);
			}
			if (logic.GetEventDefinition().IsSeason())
			{
				controller.currentSeasonEventLogic = logic;
				Game.I.uiPredictionList.SetActiveSeason(logic.Prediction);
			}

			if (Game.I.mapController.CheckFrameElapsed(1.0f))
				yield return null;
		}

		controller._anEventHasBeenSeen = _anEventHasBeenSeen;
		controller._theOracleHasAppeared = _theOracleHasAppeared;
		controller.apocalypseController.Arrived = _apocalypseAppeared;
		controller.apocalypseController.DayOfArrival = _dayOfArrival;
		_anEventTriggeredByScaleHasBeenSeen.GetValues(controller._anEventTriggeredByScaleHasBeenSeen);

		_eventOfClassWitnessed.GetValues(controller._eventOfClassWitnessed);
		// Handed over through an out parameter, so the controller's severity list is replaced, not
		// merged.
		_eventOfSeverityWitnessed.GetValues(out controller._eventOfSeverityWitnessed);

		if (!usingNewSerialization)
		{
			additionalEventDefData.GetValues(controller.additionalEventDefData);
		}

		controller.luckyPseudoRandomizer.SetTotalRolls(_goodRandomizerData);
		yield break;
	}

	/// <summary>
	/// Writes the snapshot taken by SetValues, with counts before their entries so Load can size
	/// its arrays. The controller's own save data object is also serialized here, which needs
	/// eventController to be set.
	/// </summary>
	public void Save()
	{
		if (!GConfig.I.EnabledEvents)
			return;

		SS.SetInt("initialEventsSequenceIndex", initialEventsSequenceIndex);

		// Missed event and queue predictions
		SS.SetInt("nMissedEventPredictions", this.nMissedEventPredictions);
		SS.SetInt("nQueuePredictions", nQueuePredictions);
		foreach (EventPredictionData predictionQueueData in predictionsQueueData)
			predictionQueueData.Save();

		SS.SetInt("nActivePredictions", nActivePredictions);
		foreach (EventPredictionData predictionActiveData in predictionsActiveData)
			predictionActiveData.Save();

		SS.SetInt("nPastPredictions", nPastPredictions);
		foreach (EventPredictionData predictionsPastData in predictionsPastData)
			predictionsPastData.Save();

		blockedEventTraits.Save();
		eventClassChooserHotness.Save();

		SS.SetBool("_anEventHasBeenSeen", _anEventHasBeenSeen);
		SS.SetBool("_theOracleHasAppeared", _theOracleHasAppeared);
		SS.SetBool("_apocalypseAppeared", _apocalypseAppeared);
		SS.SetInt("_dayOfArrival", _dayOfArrival);
		_anEventTriggeredByScaleHasBeenSeen.Save();

		_eventOfClassWitnessed.Save();
		_eventOfSeverityWitnessed.Save();

		SS.SetInt("_goodRandomizerData", _goodRandomizerData);

		SS.SetSerialized("EventController_SaveData", eventController.saveData);

		additionalEventDefData.Save();
		pastEventsList.Save();
		pastEventsListDEFS.Save();
	}

	/// <summary>
	/// Reads what Save wrote into this object's fields. The only change to the controller is its
	/// save data, which is replaced here or created new when the key is absent, so eventController
	/// must already be set.
	/// </summary>
	public void Load()
	{
		if (!GConfig.I.EnabledEvents)
			return;

		initialEventsSequenceIndex = SS.GetInt("initialEventsSequenceIndex");

		// Missed event and queue predictions
		this.nMissedEventPredictions = SS.GetInt("nMissedEventPredictions");
		nQueuePredictions = SS.GetInt("nQueuePredictions");
		// Entries are recreated with the same q, a and p keys that SetValues used, and then each
		// one loads its own record.
		predictionsQueueData = new EventPredictionData[nQueuePredictions];
		for (int i = 0; i < nQueuePredictions; i++)
			predictionsQueueData[i] = new EventPredictionData(string.Format("q{0}", i));
		foreach (EventPredictionData predictionQueueData in predictionsQueueData)
			predictionQueueData.Load();

		nActivePredictions = SS.GetInt("nActivePredictions");
		predictionsActiveData = new EventPredictionData[nActivePredictions];
		for (int i = 0; i < nActivePredictions; i++)
			predictionsActiveData[i] = new EventPredictionData(string.Format("a{0}", i));
		foreach (EventPredictionData predictionActiveData in predictionsActiveData)
			predictionActiveData.Load();

		nPastPredictions = SS.GetInt("nPastPredictions");
		predictionsPastData = new EventPredictionData[nPastPredictions];
		for (int i = 0; i < nPastPredictions; i++)
			predictionsPastData[i] = new EventPredictionData(string.Format("p{0}", i));
		foreach (EventPredictionData predictionsPastData in predictionsPastData)
			predictionsPastData.Load();

		blockedEventTraits.Load();
		pastEventsList.Load();
		pastEventsListDEFS.Load();
		eventClassChooserHotness.Load();

		_anEventHasBeenSeen = SS.GetBool("_anEventHasBeenSeen");
		_theOracleHasAppeared = SS.GetBool("_theOracleHasAppeared");
		_apocalypseAppeared = SS.GetBool("_apocalypseAppeared");
		_dayOfArrival = SS.GetInt("_dayOfArrival");
		_anEventTriggeredByScaleHasBeenSeen.Load();

		_eventOfClassWitnessed.Load();
		_eventOfSeverityWitnessed.Load();

		additionalEventDefData.Load();

		_goodRandomizerData = SS.GetInt("_goodRandomizerData");

		eventController.saveData = SS.GetSerializedOrNew<EventControllerSaveData>("EventController_SaveData");
	}

	public override string ToString()
	{
		if (!GConfig.I.EnabledEvents)
			return "";

		string str = "";
		return str;
	}

	/// <summary>
	/// Only sets the controller reference, which Load needs before it can restore the controller's
	/// save data.
	/// </summary>
	public void Connect(EventController controller)
	{
		this.eventController = controller;
	}
}
