/*
 * Builds text statistics over event definitions and answers questions about upcoming event
 * predictions, the current event and per-event hit results. PrintStats counts events per category,
 * then feeds a chain of typed filters into EvaluateFilters, which splits the list into every
 * combination of filter values and reports each count. Prediction queries walk
 * nextPredictionsList, matching on event class, nature and arrival turn. RegisterNValue and
 * RegisterNTargetsHit write into the incoming prediction's HitResults at currentEventEffectIndex,
 * after CheckHitResultsReady has made sure that array exists. ExclusiveTagPair is a root/branch
 * string pair that compares by value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public partial class EventController : MonoBehaviour, IClearable, ISaveable
{
    /// <summary>
    /// Returns one multi-line report: single category counts first, then a rarity × main-scale ×
    /// strength breakdown appended by EvaluateFilters.
    /// </summary>
    public string PrintStats(List<EventDefinition> events)
    {
        string stats = "";
        stats += string.Format("Total events: {0}\n", events.Count);
        stats += string.Format("Total LUCKY events: {0}\n", events.Count(e => e.IsLucky()));
        stats += string.Format("Total APOCALYPSE events: {0}\n", events.Count(e => e.IsApocalypse()));
        stats += string.Format("Total WEATHER events: {0}\n", events.Count(e => e.IsWeather()));
        stats += string.Format("Total SEASON events: {0}\n", events.Count(e => e.IsSeason()));
        stats += string.Format("Total CHOICE events: {0}\n", events.Count(e => e.IsChoice()));
        stats += "Meta-Natures: \n";
        // Non.Risk and Risk use the same predicate negated, so the two lines always add up to the
        // total count.
        stats += string.Format(" - Non.Risk: {0}\n", events.Count(e => !e.IsRisk()));
        stats += string.Format(" - Risk: {0}\n", events.Count(e => e.IsRisk()));

        int[] rarities = new int[] { 1, 2, 3, 4, 5, 6 };
        EventNature[] natures = new EventNature[]
        {
            EventNature.ScaleFlow,
            EventNature.Season,
            EventNature.Risk,
            EventNature.Apocalyptic,
            EventNature.Lucky,
            EventNature.Minor,
            EventNature.ApocalypticLucky
        };

        string[] scaleDefs = new string[] { "Heat", "Cold", "Serenity", "Health", "Nature" };
        int[] strengths = new int[] { 0, 1, 2, 3, 5, 6, 7 };
        EventSeverity[] severities = new EventSeverity[]
        {
            EventSeverity.apocalyptic,
            EventSeverity.good,
            EventSeverity.simple,
            EventSeverity.strong,
            EventSeverity.minor
        };

        // Each filter pairs a value table with a predicate, and only filters passed to
        // EvaluateFilters affect the report.
        Filter severityFiler = CreateFilter(severities, (e, v) => e.Severity == v);
        Filter rarityFilter = CreateFilter(rarities, (e, v) => e.rarity == v);
        Filter naturesFilter = CreateFilter(natures, (e, v) => e.Nature == v);
        // Compares the name of the event's main class against the plain strings in scaleDefs, so
        // an event whose main class has any other name matches no scale value.
        Filter scaleFilter = CreateFilter(scaleDefs, (e, v) => e.GetMainClass().name == v);
        // Only the first scale condition's minValue is checked, and events without scale
        // conditions match no strength value, so they drop out of every strength line.
        Filter strenghFilter = CreateFilter(strengths, (e, v) => e.HasSomeScaleConditions() && e.scaleConditions[0].minValue == v);

        // Combinations holding fewer than three events are flagged in the output.
        int minNumber = 3;
        string s = "Rarity-Scale-Condition\n";
        // Filter order sets header order: with these three filters there are 6 × 5 × 7 = 210
        // lines, headed like "-1-Heat-0", where the header starts empty and each filter adds
        // "-value".
        EvaluateFilters(ref s, events, minNumber, rarityFilter, scaleFilter, strenghFilter);
        stats += s;
        return stats;
    }

    /// <summary>
    /// Appends one " value: count" line per entry of values, counting events that evalFunc accepts
    /// for that value.
    /// </summary>
    private void AppendStats<T>(ref string s, List<EventDefinition> events, T[] values, Func<EventDefinition, T, bool> evalFunc)
    {
        foreach (var v in values)
        {
            s += string.Format(" {0}: {1}\n", v, events.Count(e => evalFunc(e, v)));
        }
    }


    /// <summary>
    /// Wraps typed values and their predicate in a Filter&lt;T&gt;, so filters over ints, enums and
    /// strings can share one params Filter[] array.
    /// </summary>
    private Filter CreateFilter<T>(T[] values, Func<EventDefinition, T, bool> evalFunc) => new Filter<T> { values = values, evalFunc = evalFunc };

    /// <summary>
    /// Untyped base that lets EvaluateFilters apply filters of different value types in turn.
    /// </summary>
    abstract class Filter
    {
        public abstract void ExtractLists(FilteredList eList, List<FilteredList> outLists);
    }

    class Filter<T> : Filter
    {
        public T[] values;
        public Func<EventDefinition, T, bool> evalFunc;

        /// <summary>
        /// Adds one new list to outLists per value, even when it is empty, so every combination
        /// still gets a report line.
        /// </summary>
        public override void ExtractLists(FilteredList eList, List<FilteredList> outLists)
        {
            foreach (var v in values)
            {
                // The predicate is evaluated with v fixed, so an event matching several values
                // lands in several sublists.
                var myList = eList.list.LWhere(e => evalFunc(e, v));
                // Extends the parent header with "-value", building the combination path one
                // filter at a time.
                var filteredList = new FilteredList { header = string.Format("{0}-{1}", eList.header, v), list = myList };
                outLists.Add(filteredList);
            }
        }
    }

    /// <summary>
    /// A labelled subset of events; header records which filter values produced it.
    /// </summary>
    class FilteredList
    {
        public string header;
        public List<EventDefinition> list = new List<EventDefinition>();
    }

    /// <summary>
    /// Starts from one unlabelled list holding all events, and each filter replaces the current
    /// lists with their splits, giving the cross product of all filter values. With no filters it
    /// prints a single line with an empty header.
    /// </summary>
    private void EvaluateFilters(ref string s, List<EventDefinition> originalList, int minNumber, params Filter[] filters)
    {
        List<FilteredList> filteredLists = new List<FilteredList>();
        filteredLists.Add(new FilteredList { list = originalList, header = "" });

        foreach (var filter in filters)
        {
            List<FilteredList> outLists = new List<FilteredList>();
            // The outer loop runs over previous lists, so output stays grouped by earlier filter
            // values, e.g. all "-1-…" lines before "-2-…".
            foreach (var f in filteredLists) filter.ExtractLists(f, outLists);
            filteredLists = outLists;
        }

        // print
        foreach (var f in filteredLists)
        {

            s += " "+ f.header + ": ";
            var num = f.list.Count;
            // The flag is written just before the number, giving text like " -1-Heat-0: TOO
            // LOW!2".
            if(num < minNumber)
            {
                s += "TOO LOW!";
            }
            s += string.Format("{0}\n", num);
        }
    }

    public EventControllerSaveData saveData = new EventControllerSaveData();

    /// <summary>
    /// Static switches are shared by every controller instance and keep their value across
    /// instances.
    /// </summary>
    public static bool CircumstantialCanSnowball = true;
    public bool ALWAYS_FATED_ONLY = true;
    public static bool BossCanSnowball = true;
    public static bool SeasonsArePreDefined = true;
    public static bool SeasonsHaveFixedRisksAfter = true;
    public static bool WeatherThreatTemporary = false;
    public static bool NoRerollBoonEnabled = false;
    public static bool ScaleEffectsOnRoll = false;
    public static bool ScaleLevelOnRoll = true;
    public static bool ReduceChainDepthAtFirstYear = true;

    public static bool MortalsPreDefined = true;
    public static bool MaxThreatBecomesMortal = true;
    public static bool LosingChainsBecomesMortal = false;
    public static bool LosingEventsInARowBecomesMortal = true;
    public static int DeadlyAtFailedInARow = 3;
    public static int DeadlySkullsRiseAtThreat = 3;

    public static bool HighDangerBecomesMortal = false;

    public static bool BossAlwaysExclusive = false;

    public static bool NonLinearThreatEffectScaling = true;
    /// <summary>
    /// Limits ForcedStrength to 0–7 in the Unity inspector, and ForcedDanger converts it through
    /// EventDefinition.StrengthToDangerThreshold on each read.
    /// </summary>
    [Range(0, 7)]
    public int ForcedStrength = 1;
    public int ForcedDanger => EventDefinition.StrengthToDangerThreshold(ForcedStrength);

    public static bool TEST_WEATHERS = false,
        TEST_IGNORE_SEASONS = false,
        VILLAGE_SIZE_AFFECTS_SELECTION = false,
        ALLOW_MULTIPLE_EVENTS_PER_TURN = false,
        USE_SHARED_LOADING = true,
        SEPARATE_OMENS = true,
        ADD_RISK_AFTER_OMENS = true,
        SCALES_SLEEP_ON_UNPREVENTABLE = true,
        OMENS_CAN_CHAIN = false,
        INFRA_EVENTS_AT_HIGHER_TURNS = false,
        MULTIPLE_EVENTS_AT_HIGHER_TURNS = true,
        START_GAME_SPEEDUP = true;
    private static bool SAVE_EVENTS_LOG = false,
        LOG_START_VISIONS = true,
        FIZZLE_AT_ZERO_THREAT = false;

    static readonly EventNature[] allRandomizableNatures = new EventNature[] { EventNature.Risk };
    /// <summary>
    /// Used by EventComingUpFor and EventIsInRangeOfDays whenever the caller passes null for
    /// natures.
    /// </summary>
    private static EventNature[] defaultNaturesToConsider = new EventNature[] { EventNature.Risk, EventNature.ToBe };

    [Serializable]
    public class InitialPrediction
    {
        public int predictionTurnDelta; // how much delta there is with custom turn unlocked event
        public EventPrediction prediction;
        /// <summary>
        /// Copies the turn delta and builds a new EventPrediction from the other's through its copy
        /// constructor rather than sharing the reference.
        /// </summary>
        public InitialPrediction(InitialPrediction other)
        {
            predictionTurnDelta = other.predictionTurnDelta;
            prediction = new EventPrediction(other.prediction);
        }
    }

    public List<EventPrediction> incomingPredictions = new List<EventPrediction>();
    public List<EventPrediction> justPassedPredictions = new List<EventPrediction>();

    public static bool DEBUG_STRENGTH = true;

    string file_string_total = "",
           file_string_daily_events = "";

    List<EventDefinition> AllEventDefinitionsCache = new List<EventDefinition>();
    public List<EventDefinition> allEventDefinitions_AllExpansions = new List<EventDefinition>();
    public List<EventDefinition> allFixedEventDefinitions_AllExpansions = new List<EventDefinition>();
    public List<EventDefinition> todayEvents = new List<EventDefinition>();
    public List<EventPrediction> PossibleNextPredictions = new List<EventPrediction>();

    public List<EventDefinition> lastPapableEvents = new List<EventDefinition>();
    public List<EventDefinition> lastFallbackEvents = new List<EventDefinition>();
    public Dictionary<EventDefinition, string> statusDict = new Dictionary<EventDefinition, string>();
    public Dictionary<EventDefinition, float> weightDict = new Dictionary<EventDefinition, float>();

    List<EventDefinition> fallbackEvents = new List<EventDefinition>();

    /// <summary>
    /// Removes the current event from pastEventsList before todayEvent is overwritten, because
    /// afterwards the old reference is no longer at hand; the replacement is then appended, so
    /// history holds it instead. When fixBossTwoEventsBug is true, the logic is not prepared again
    /// and the just-passed prediction only gets its Event swapped, keeping its assigned logic.
    /// </summary>
    public void ReplaceCurrentEventWith(EventDefinition ev, bool fixBossTwoEventsBug = false)
    {
        pastEventsList.Remove(todayEvent); 
        Cat.Debug.Log("REPLACING TODAY EVENT WITH " + ev.name);

        if (!fixBossTwoEventsBug)
        {
            incomingEventLogic = PrepareEvent(ev);
        }
        todayEvent = ev;
        if (justPassedPrediction != null)
        {
            justPassedPrediction.Event = ev;
            if (!fixBossTwoEventsBug)
            {
                justPassedPrediction.AssignLogic(incomingEventLogic);
            }
        }
        pastEventsList.Add(ev);
    }

    /// <summary>
    /// Terrain logic runs its per-target coroutine on the terrain and, when a non-task building
    /// stands there, each BuildingEventEffect under the logic, inactive ones included, also runs on
    /// that building. Building logic runs only when such a building exists; other logic types do
    /// nothing. Coroutines are started, not awaited.
    /// </summary>
    public void ExecuteEffectsOnTerrain(EventLogic eventLogic, MapTerrain terrain)
    {
        if (eventLogic is TerrainEventLogic)
        {
            StartCoroutine((eventLogic as TerrainEventLogic).InternalExecutionPerTargetCO(terrain));
            if (terrain.HasNonTaskBuilding())
            {
                var l = eventLogic.GetComponentsInChildren<BuildingEventEffect>(true);
                foreach (var c in l)
                {
                    StartCoroutine(c.PerformSingle(terrain.ActualBuilding));
                }
            }
        }
        else if (eventLogic is BuildingEventLogic)
        {
            if (terrain.HasNonTaskBuilding())
                StartCoroutine((eventLogic as BuildingEventLogic).InternalExecutionPerTargetCO(terrain.ActualBuilding));
        }
    }

    /// <summary>
    /// Ratios use float division, so a zero denominator gives Infinity or NaN rather than an
    /// exception; e.g. 12 distinct of 40 available gives 0.3.
    /// </summary>
    public class EventStatistics
    {
        public int totalAvailableEvents;
        public int totalDaysPassed;
        public int totalEventsAppeared;
        public int totalDistinctEventsAppeared;

        public float totEventsFoundPercent => totalDistinctEventsAppeared * 1f / totalAvailableEvents;
        public float numEventsPerDay => totalEventsAppeared * 1f / totalDaysPassed;
        public float newAgainstRepeatedEventsRatio => totalDistinctEventsAppeared * 1f / totalEventsAppeared;
    }

    #region Predictions

    /// <summary>
    /// A disabled scale is never awake, even after the apocalypse has arrived; an arrived
    /// apocalypse wakes every enabled scale. When a prediction is arriving soon but visible UI is
    /// required and no UI prediction wakes this scale, the check falls through to the incoming
    /// prediction test.
    /// </summary>
    public bool IsScaleAwake(ScaleDefinition scale, int deltaDays = 0, bool onlyIfPredictionUIsAreVisible = true)
    {
        if (!Game.I.scalesHandler.GetBalance(scale).saveData.Enabled)
        {
            return false;
        }

        if (apocalypseController != null && apocalypseController.Arrived)
        {
            return true;
        }

        if (IsPredArrivingSoon(scale, deltaDays))
        {
            if (onlyIfPredictionUIsAreVisible)
            {
                for (int i = 0; i < Game.I.uiPredictionList.UIPredictions.Count; i++)
                {
                    if (Game.I.uiPredictionList.UIPredictions[i].EventPrediction.AwakesScale(scale))
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
        }

        if (incomingPrediction != null && !incomingPrediction.Completed && incomingPrediction.AwakesScale(scale))
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Temperature classes match each other as a group; otherwise class IDs must be equal. The
    /// prediction's nature must be listed and it must arrive within vision range; upToArrivalDay of
    /// 0 means no turn limit. Returns on the first match.
    /// </summary>
    public bool EventComingUpFor(EventClass eventClass, EventNature[] naturesToConsider = null, int upToArrivalDay = 0)
    {
        if (naturesToConsider == null)
        {
            naturesToConsider = defaultNaturesToConsider;
        }

        for (int i = 0; i < nextPredictionsList.Count; i++)
        {
            var pred = nextPredictionsList[i];
            if ((eventClass.isTemperature && pred.eventClass.isTemperature) || pred.eventClass.ID == eventClass.ID)
            {
                bool checkNature = false;
                foreach (var consider in naturesToConsider)
                {
                    if (pred.IncomingNature == consider)
                    {
                        checkNature = true;
                        break;
                    }
                }
                if (checkNature)
                {
                    if (pred.GetArrivesInVisionRangePlusDelta(0))
                    {
                        if (upToArrivalDay == 0 || pred.PredictedArrivalTurn <= upToArrivalDay)
                        {
                            Cat.Debug.LogWarning(string.Format("We have {0} coming up soon", pred));
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike EventComingUpFor, this compares the prediction's class ID with the scale's own ID,
    /// skips the vision range check, and accepts arrival turns from fromDay through toDay
    /// inclusive.
    /// </summary>
    public bool EventIsInRangeOfDays(ScaleDefinition scaleDef, EventNature[] naturesToConsider, int fromDay, int toDay)
    {
        if (naturesToConsider == null)
        {
            naturesToConsider = defaultNaturesToConsider;
        }

        for (int i = 0; i < nextPredictionsList.Count; i++)
        {
            var pred = nextPredictionsList[i];
            if ((scaleDef.eventClass.isTemperature && pred.eventClass.isTemperature) || pred.eventClass.ID == scaleDef.ID)
            {
                bool checkNature = false;
                foreach (var consider in naturesToConsider)
                {
                    if (pred.IncomingNature == consider)
                    {
                        checkNature = true;
                        break;
                    }
                }
                if (checkNature && pred.PredictedArrivalTurn >= fromDay && pred.PredictedArrivalTurn <= toDay)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Moves the turn forward until no prediction lands on it: with predictions at turns 5 and 6,
    /// input 5 returns 7, while a free turn is returned unchanged.
    /// </summary>
    public int FixDayAvoidingOtherEvents(int predictedArrivalTurn)
    {
        while (true)
        {
            bool busy = false;
            foreach (var prediction in nextPredictionsList)
            {
                if (prediction.PredictedArrivalTurn == predictedArrivalTurn)
                {
                    busy = true;
                    break;
                }
            }
            if (!busy)
            {
                break;
            }
            predictedArrivalTurn++;
        }
        return predictedArrivalTurn;
    }

    #endregion

    /// <summary>
    /// Silently does nothing when there is no incoming prediction; otherwise writes into the slot
    /// chosen by currentEventEffectIndex.
    /// </summary>
    public static void RegisterNValue(int nValue)
    {
        var p = Game.I.eventController.incomingPrediction;
        if (!Game.I.eventController.CheckHitResultsReady(p))
        {
            return;
        }
        p.saveData.HitResults[currentEventEffectIndex].NValue = nValue;
    }

    public static void RegisterNTargetsHit(int nValue)
    {
        var p = Game.I.eventController.incomingPrediction;
        if (!Game.I.eventController.CheckHitResultsReady(p))
        {
            return;
        }
        p.saveData.HitResults[currentEventEffectIndex].NTargetsHit = nValue;
    }

    /// <summary>
    /// Returns false only for a null prediction. When HitResults has no elements it is replaced by
    /// four fresh entries, so indices 0–3 are then valid; an existing non-empty array keeps its
    /// length and contents.
    /// </summary>
    public bool CheckHitResultsReady(EventPrediction prediction)
    {
        if (prediction == null)
        {
            Cat.Debug.LogWarning("Cannot handle hit results, no prediction");
            return false;
        }

		if (!ListUtilities.HasElements(prediction.saveData.HitResults))
        {
            prediction.saveData.HitResults = new HitResult[4];
            for (int i = 0; i < prediction.saveData.HitResults.Length; i++)
            {
                prediction.saveData.HitResults[i] = new HitResult();
            }
        }
        return true;
    }
}

/// <summary>
/// Value-style pair compared by its root and branch strings.
/// </summary>
[Serializable]
public class ExclusiveTagPair
{
    public string root;
    public string branch;
    /// <summary>
    /// Same text as ToString, formatted "root: branch".
    /// </summary>
    public string RootAndBranch { get => ToString(); }
    public override string ToString()
    {
        return string.Format("{0}: {1}", root, branch);
    }
    public override bool Equals(object obj)
    {
        // Null and objects of other types are never equal, because the type test fails for them.
        if (!(obj is ExclusiveTagPair))
        {
            return false;
        }
        var other = obj as ExclusiveTagPair;
        return other.root == root && other.branch == branch;
    }
    public override int GetHashCode()
    {
        // Combines both string hashes, so a null root or branch throws here even though Equals
        // accepts nulls.
        return root.GetHashCode() * 17 + branch.GetHashCode();
    }
}
