/*
 * Describes one game event as a serialized definition: its rarity, nature, duration, scale
 * conditions, chain links, traits and balancing counters. Computed members turn these fields into
 * lasting turns, rarity weights, strength and danger ranges, levels and icons for the UI. Many
 * members first load and cache the event's EventLogic prefab through EventLogicPrefab, then
 * inspect its child selectors and effects. An event whose mergedWithEventID names another event
 * takes that event's name and visibility, and forwards encounters to it. Unlocking spreads outward
 * to chained events, to definitions referenced by the prefab's components, and to the event's
 * traits. The nested SaveData holds per-event runtime state: a hotness countdown and byte flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cat.Localization;
using Cat;
using Debug = Cat.Debug;
using Math = System.Math;

[Serializable]
public class EventDefinition : GameElementDefinition
{
    #region Duplication

    public bool IsMergeSource;
    /// <summary>
    /// Zero or this event's own ID means the event is not merged; any other value is the ID of the
    /// event this one stands in for (see IsMergedWithOtherEvent).
    /// </summary>
    public int mergedWithEventID;
    /// <summary>
    /// When true, the merge applies only to selection, and this event keeps its own Agepedia name,
    /// visibility and encounter state.
    /// </summary>
    public bool IsMergedInSelectionOnly;

    #endregion Duplication

    #region Listing

    /// <summary>
    /// Filled lazily by EventLogicPrefab and marked NonSerialized, so it is never written into the
    /// asset and must be resolved again at runtime.
    /// </summary>
    [NonSerialized] public Ref<EventLogic> eventLogicPrefabGO;
    
    #endregion

    #region Property

    /// <summary>
    /// Converted to a selection weight by RarityToMultiplier; the inspector restricts it to 1
    /// through 5.
    /// </summary>
    [Header("Rarity")]
    [Range(1, 5)]
    public int rarity = 1;

    [Header("Parameters")]
    public bool isFake;
    public bool isInternal;
    public bool IsFallback;

    [Header("Nature")]
    public EventNature Nature;
    public bool luckyApocalypse;

    [Header("Duration")]
    public EventDuration Duration;
    
    [Header("Conditions")]
    public List<EventClass> classes;

    /// <summary>
    /// The first entry is treated as the main condition by ConditionSign, MinStrength, MaxStrength
    /// and MinLevel.
    /// </summary>
    public List<ScaleCondition> scaleConditions;
    public bool coldEventAtZero;
    public int effectSign;
    public bool unique;
    public bool disableInDemo;

    [Header("Specific")]
    public bool isChoice;

    [Header("Severity")]
    public EventSeverity Severity;

    [Header("Traits")]
    public EventTrait[] traits;


    [Header("Visuals")]
    public EventArrivalChoice arrivalChoice = EventArrivalChoice.Any;


    // ************************************************
    // Balancing
    // ************************************************

    [HideInInspector] public float weight;

    [Header("Season-specific Definitions")]
    public Season season;

    // ************************************************
    // War
    // ************************************************
    [Header("War")]
    public Age.Combat.InvasionData invasionData;
    
    // ************************************************
    // Chainable
    // ************************************************

    [Header("Unlocking")]
    public bool unlockedWithChain;
    public bool unlockedFromChain;

    [Header("Chain")]
    public EventChainType chainType;
    public EventDefinition chainFrom;
    public ExclusiveTagPair chainExclusiveTags;
    public string chainChoicePath;                // Direct chaining: ACT FROM CHOICE   [only if CHAIN FROM != null]  // Must be filled if PROBABILITY is 100% and PATH has exlusivity.
    public string triggerNextTag;
    public string tagForTrigger;
    /// <summary>
    /// Shared result list for GetChainedEventsBy, cleared on every call, so a returned list is
    /// overwritten by the next call.
    /// </summary>
    private List<EventDefinition> chainedEventsCache;
    /// <summary>
    /// Built on the first call to GetTriggerTaggedChainedEvents and never rebuilt afterward.
    /// </summary>
    private List<EventDefinition> triggeredChainCache;

    [Header("Next Events")]
    public EventDefinition[] nextEvents;

    public bool PrevTagRequired;
    public string[] PrevTags;
    public string[] CurrentTags;
    public bool FateSeeded;
    public bool FateChaining;

    
    // ************************************************
    // Scaling
    // ************************************************
    public bool CanBeBoss;
    public bool BossExclusive;
    public bool CanBeReckoning;
    public bool CanBeMinor;
    public bool ForcedMortal;
    public int NextNumber;

    #endregion Property

    #region Visual

    [Header("Element Tagging")]
    public bool TagLinkInverted;
    public TagAssignment[] TagAssignments;
    public LabelDefinition[] ConnectionAssignments;

    #endregion Visual

    #region Season

    public ApocalypsePhase apocalypsePhase;

    #endregion Season

    
    // ************************************************
    // Sprites
    // ************************************************
    [NonSerialized] public Ref<Sprite> natureIcon_Cached;
    /// <summary>
    /// Caches the icons read by NatureIcon and NatureIcon2X; once set, they are not recomputed even
    /// if the nature later changes.
    /// </summary>
    [NonSerialized] public Ref<Sprite> natureIcon2x_Cached;
    
    #region Threat
    
    /// <summary>
    /// While true, CurrentThreatForParametric returns TEST_THREAT instead of reading the incoming
    /// prediction.
    /// </summary>
    public static bool USE_TEST_THREAT;
    public static int TEST_THREAT = 0;
    
    #endregion

    #region Old value and balancing

    /// <summary>
    /// requiredMinPips is the pip count that TestAddConstraints spawns up to and that
    /// BaseConstraintsAreValid checks.
    /// </summary>
    [Header("Base Constraints")]
    public int requiredMinPips;
    public int preferredPips;
    public bool GetExactlyOneOther;
    
    public MechanicDefinition[] Mechanics;

    public BalanceHelper.EAVResults EavResults = new ();

    public int NConsidered;
    public int NPapable;
    public int NSelected;
    
    public int NConsideredFake;
    public int NPapableFake;
    public int NSelectedFake;

    #endregion

    #region Getters/Setters

    /// <summary>
    /// Unlocking an event does not make it encountered or known; those states are set separately,
    /// as in SetEncountered_Inner.
    /// </summary>
    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;
    public override GameDefinitionType DefType => GameDefinitionType.EventDefinition;
    public override Sprite SpecificIcon => NatureIcon;
    
    #region Merging

    /// <summary>
    /// For an event merged in the Agepedia, looks up the target by ID and returns its name, so both
    /// entries display the same name; the lookup recurses if the target is itself merged.
    /// </summary>
    public override string GetPrettyName(bool forceNoColor = false)
    {
        if (IsMergedInAgepedia)
            return DefinitionsHelper.GetDefinitionByID<EventDefinition>(mergedWithEventID).GetPrettyName(forceNoColor);

        return base.GetPrettyName(forceNoColor);
    }

    /// <summary>
    /// Hides events merged in the Agepedia, so only the merge target is counted as a visible entry.
    /// </summary>
    public override bool CountAsVisible()
    {
        return base.CountAsVisible() && !IsMergedInAgepedia;
    }

    // Different event ---------
    public bool IsMergedWithOtherEvent => mergedWithEventID != 0 && mergedWithEventID != ID;

    // Selection (+ AP) --------
    // If defined for merging, only once added to the event selection, this is behaving like the "other" event
    public bool IsMergedInSelection => IsMergedWithOtherEvent;

    // Only Agepedia --------
    public bool IsMergedInAgepedia => IsMergedWithOtherEvent && !IsMergedInSelectionOnly;
    
    #endregion

    /// <summary>
    /// Resolves the prefab on first access. With async loading during play, the event's position in
    /// the holder's IDs array is used as an index into its List, so the two arrays must stay in the
    /// same order. Otherwise the prefab is loaded from Resources by naming convention: an asset
    /// named "Flood" loads "EventLogics/Flood_Logic". If that load finds nothing, the cache stays
    /// null and the load is tried again on the next access.
    /// </summary>
    public EventLogic EventLogicPrefab
    {
        get
        {
            if (eventLogicPrefabGO.isNull)
            {
                if (DataLoader.USE_NEW_ASYNC_LOADING && Application.isPlaying)
                {
                    int index = Array.IndexOf(DataLoader.eventLogicLoadableHolder.IDs, ID);
                    GameObject logicGO = DataLoader.eventLogicLoadableHolder.List[index];
                    eventLogicPrefabGO.Set(logicGO.GetComponent<EventLogic>());
                }
                else
                {
                    GameObject logicGO = Resources.Load<GameObject>("EventLogics/" + name + "_Logic");
                    if (logicGO != null)
                        eventLogicPrefabGO.Set(logicGO.GetComponent<EventLogic>());
                }
            }

            return eventLogicPrefabGO.reference;
        }
    }
    
    /// <summary>
    /// How the Agepedia will treat the Nature of the event.
    /// Main difference is that Boon overrides all other natures.
    /// </summary>
    public EventNature AgepediaNature
    {
        // Checks run in priority order: Boon, Apocalyptic, Boss (BossExclusive), Deadly
        // (ForcedMortal), then the raw Nature. A boss-exclusive lucky event therefore reports
        // Boon, while a boss-exclusive non-lucky event reports Boss.
        get
        {
            // priority over everything else
            if (IsBoon)
                return EventNature.Boon;

            if (IsApocalypse())
                return EventNature.Apocalyptic;

            if (BossExclusive)
                return EventNature.Boss;

            if (ForcedMortal)
                return EventNature.Deadly;

            // default
            return Nature;
        }
    }
    
    public bool IsRisk()
    {
        return IsNatureRisk(Nature);
    }
    public static bool IsNatureRisk(EventNature nature)
    {
        return nature == EventNature.Risk;
    }
    public static bool IsNatureToBe(EventNature nature)
    {
        return nature == EventNature.ToBe;
    }
    public bool IsSeason()
    {
        return Duration == EventDuration.Season;
    }
    public bool IsWeather()
    {
        return Duration == EventDuration.Weather || Duration == EventDuration.WeatherShort;
    }

    /// <summary>
    /// IsLucky is passed through so that weather events pick the good or the bad weather length
    /// from the config.
    /// </summary>
    public int LastingTurns => LastingTurnsFromDuration(Duration, IsLucky());

    /// <summary>
    /// One-turn durations (Instant, Flow, InstantGood, Choice) return 1, and timed durations read
    /// their turn count from GConfig. Permanent and Season return FOREVER. Any enum value not
    /// listed throws.
    /// </summary>
    public static int LastingTurnsFromDuration(EventDuration duration, bool isLucky = false)
    {
        switch (duration)
        {
            case EventDuration.Instant:
            case EventDuration.Flow:
            case EventDuration.InstantGood:
                return 1;
            case EventDuration.Temporary:
                return GConfig.I.continuousEventsTurns;
            case EventDuration.Weather:
                return isLucky ? GConfig.I.weatherEventsTurnsGood : GConfig.I.weatherEventsTurnsBad;
            case EventDuration.WeatherShort:
                return GConfig.I.weatherShortEventsTurns;
            case EventDuration.Permanent:
            case EventDuration.Season:
                return FOREVER;
            case EventDuration.Choice:
                return 1; // No need to store events because choice is not kept over turns
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    /// <summary>
    /// Sentinel value of -1, returned for durations that never expire on their own.
    /// </summary>
    private static int FOREVER = -1;

    public bool Continuous => IsContinuous(Duration);

    /// <summary>
    /// True exactly for the durations that can last more than one turn: Temporary, Weather,
    /// WeatherShort, Permanent and Season.
    /// </summary>
    public static bool IsContinuous(EventDuration duration)
    {
        switch (duration)
        {
            case EventDuration.Instant:
            case EventDuration.Flow:
            case EventDuration.InstantGood:
                return false;
            case EventDuration.Temporary:
            case EventDuration.Weather:
            case EventDuration.Permanent:
            case EventDuration.Season:
            case EventDuration.WeatherShort:
                return true;
            case EventDuration.Choice:
                return false;
            default:
                throw new ArgumentOutOfRangeException(nameof(duration), duration, null);
        }
    }
    
    public bool LastingUntilCanceled => IsSeason();
    
    public float RarityMultiplier => RarityToMultiplier(rarity);
    
    /// <summary>
    /// Maps rarity to an exponent (1, 2, 3, 5, 7) and returns 1 / (2^exp − 1). Rarity 1 gives 1,
    /// rarity 2 gives 1/3, rarity 3 gives 1/7, rarity 4 gives 1/31 and rarity 5 gives 1/127, so
    /// each step makes the event much less likely.
    /// </summary>
    public static float RarityToMultiplier(int rarity)
    {
        var exp = 0;
        switch (rarity)
        {
            case 1:
                exp = 1;
                break;
            case 2:
                exp = 2;
                break;
            case 3:
                exp = 3;
                break;
            case 4:
                exp = 5;
                break;
            case 5:
                exp = 7;
                break;
        }

        return 1f / (Mathf.Pow(2f, exp) - 1f);
    }
    
    /// <summary>
    /// Returns -1 only when the first condition does not straddle zero and its maxValue is zero or
    /// below. An empty list or a condition that crosses zero gives +1.
    /// </summary>
    public int ConditionSign
    {
        get
        {
            if (scaleConditions.Count == 0)
                return 1;

            if (scaleConditions[0].IsInBetweenZero)
                return 1;

            return scaleConditions[0].maxValue <= 0 ? -1 : 1;
        }
    }
    
    /// <summary>
    /// MinStrength is 0 when the main condition spans zero, otherwise the absolute MinThreat. For
    /// example, MinThreat 2 and MaxThreat 4 give MinStrength 2 and MaxStrength 4.
    /// </summary>
    public int MinStrength => MainCondition.IsInBetweenZero ? 0 : Math.Abs(MainCondition.MinThreat);
    public int MaxStrength => Math.Abs(MainCondition.MaxThreat);
    public int MinDangerStrength => StrengthToDangerThreshold(MinStrength);
    /// <summary>
    /// MaxStrength + 1 is used so that the upper danger bound is where the next strength begins.
    /// Continuing the example with the default table, MinDangerStrength is 10 (strength 2) and
    /// MaxDangerStrength is 60 (strength 5).
    /// </summary>
    public int MaxDangerStrength => StrengthToDangerThreshold(MaxStrength + 1);
    /// <summary>
    /// Strength 7 falls into the default case of every table, so this is 200 in the manual and
    /// square-minus-one tables and 100 in the default table.
    /// </summary>
    public static int MAX_DANGER_THRESHOLD => StrengthToDangerThreshold(7);

    /// <summary>
    /// The table is chosen by config: ManualAttackValues is checked first, then
    /// SquareMinusOneAttackValues, then the default table. Strengths 0 and 1 both map to 0, and any
    /// unlisted value, including negative ones, takes the table's default.
    /// </summary>
    public static int StrengthToDangerThreshold(int strength)
    {
        if (GConfig.I.ManualAttackValues)
        {
            switch (strength)
            {
                case 0:
                    return 0;
                case 1:
                    return 0;
                case 2:
                    return 10;
                case 3:
                    return 20;
                case 4:
                    return 40;
                case 5:
                    return 60;
                case 6:
                    return 100;
                default:
                    return 200;
            }
        }

        if (GConfig.I.SquareMinusOneAttackValues)
        {
            switch (strength)
            {
                case 0:
                    return 0;
                case 1:
                    return 0;
                case 2:
                    return 10;
                case 3:
                    return 30;
                case 4:
                    return 60;
                case 5:
                    return 100;
                case 6:
                    return 150;
                default:
                    return 200;
            }
        }
        switch (strength)
        {
            case 0:
                return 0;
            case 1:
                return 0;
            case 2:
                return 10;
            case 3:
                return 20;
            case 4:
                return 35;
            case 5:
                return 60;
            case 6:
                return 75;
            default:
                return 100;
        }
    }

    /// <summary>
    /// Walks strengths from 1 upward and stops at the first one whose danger threshold reaches
    /// totValue, then returns the strength just below it. With the default table and totValue 25,
    /// the walk passes 0, 10 and 20, stops at strength 4 (35) and returns 3. A totValue of 0 stops
    /// at strength 1, gives 0 and is raised to 1. Values above every threshold return
    /// MAX_SCALE_VALUE.
    /// </summary>
    public static int DangerToEquivalentStrength(float totValue)
    {
        for (var i = 1; i <= Config.MAX_SCALE_VALUE; i++)
        {
            // Turn *strength* value into *danger* value
            var l = StrengthToDangerThreshold(i);
            
            // Choose strength based on danger just below
            if (totValue <= l)
            {
                var value = i - 1;
                
                // DANGER ZERO (BLUE) NOT POSSIBLE
                if (value == 0)
                    value = 1;
                
                return value;
            }
        }

        return Config.MAX_SCALE_VALUE;
    }

    // We assume that each event has at least one condition, and we use the first one to
    // deduce what kind of event it is
    public ScaleCondition MainCondition
    {
        // Logs an error naming the event when HasElements reports no conditions, before indexing
        // the first entry.
        get
        {
            if (!scaleConditions.HasElements())
                Debug.LogError(string.Format("Event {0} does not have scale conditions!",
                    name));

            return scaleConditions[0];
        }
    }
    
    /// <summary>
    /// Event IDs 1562 to 1565 and a nature with numeric value 0 are never preventable. Otherwise
    /// the event is preventable when the config makes all events preventable, or when it is
    /// apocalyptic, has a weather duration, is a risk or is deadly.
    /// </summary>
    public bool IsPreventable => !(ID >= 1562 && ID <= 1565) && (int) Nature != 0 
                                 && (GConfig.I.AllEventsArePreventable || IsApocalypse() || IsWeather() || IsRisk() || Nature == EventNature.Deadly);

    public bool IsChoice() => isChoice;

    public bool IsLucky()
    {
        return Nature == EventNature.Lucky;
    }

    public bool IsApocalypse()
    {
        return Nature == EventNature.Apocalyptic;
    }

    #endregion Getters/Setters

    #region Unlocking

    /// <summary>
    /// Clears the chain-unlock flag before the base reset, so a reset event falls back to its
    /// normal unlock rule.
    /// </summary>
    public override void UnlockData_Reset()
    {
        unlockedFromChain = false;
        base.UnlockData_Reset();
    }

    /// <summary>
    /// When unlockedFromChain is set, the event unlocks once the event it chains from has been
    /// encountered, instead of using the base trigger.
    /// </summary>
    protected override bool InternalUnlockTrigger()
    {
        // If requested, change the primary unlock condition
        return unlockedFromChain ? ChainFromEvent.IsEncountered() : base.InternalUnlockTrigger();
    }

    /// <summary>
    /// With unlockAllEventsFromStart, the event counts as unlocked only if Mechanics is non-null,
    /// has no null entries, and every mechanic is unlocked. An empty array passes. A null array or
    /// a null entry logs an error and returns false.
    /// </summary>
    public override bool IsUnlockedFromTheStart()
    {
        if (GConfig.I.unlockAllEventsFromStart)
        {
            var containsNull = false;

            for (var i = 0; Mechanics != null && i < Mechanics.Length; i++)
            {
                if (Mechanics[i] == null)
                {
                    containsNull = true;
                    break;
                }
            }

            // Mechanics is null in the case the event only has strings parameters
            if (Mechanics==null || containsNull)
            {
                Debug.LogError(name +" has NULL mechanics!");
                return false;
            }

            for (var i = 0; i < Mechanics.Length; i++)
            {
                if (!Mechanics[i].IsUnlocked())
                    return false;
            }

            return true;
        }

        return base.IsUnlockedFromTheStart();
    }

    #endregion Unlocking

    #region Chain
    
    public bool StartRelativeChainLocked => chainType == EventChainType.Relative;
    public bool IsDirectChained => chainType == EventChainType.Direct;

    /// <summary>
    /// Scans every event definition for those with the given chain type whose chainFrom has this
    /// event's ID, optionally keeping only those flagged unlockedWithChain. The returned list is
    /// the shared cache, so callers must finish with it before calling again.
    /// </summary>
    public List<EventDefinition> GetChainedEventsBy(EventChainType _chainType, bool onlyUnlockedWithChain = false)
    {
        if (chainedEventsCache == null)
            chainedEventsCache = new List<EventDefinition>();

        chainedEventsCache.Clear();

        foreach (var ed in EventController.Instance.GetAllEventDefinitions())
        {
            // If onlyUnlockedWithChain is true, we check if conditions are met
            if (onlyUnlockedWithChain && !ed.unlockedWithChain)
                continue;

            if (ed.chainType == _chainType && (ed.chainFrom.ID == ID))
                chainedEventsCache.Add(ed);
        }
        return chainedEventsCache;
    }

    // We can intercept the events list from the ED Editor Window and list the events expected to trigger.
    // E.g. this way we check the Wandering Pipos from Nomadic Stone.
    public List<EventDefinition> GetTriggerTaggedChainedEvents()
    {
        // Collects events whose tagForTrigger equals this event's triggerNextTag under ordinal
        // comparison; string.Equals treats two nulls as equal. The result is computed once and
        // reused.
        if (triggeredChainCache == null)
        {
            List<EventDefinition> list = EventController.Instance.GetAllEventDefinitions();
            triggeredChainCache = list.LWhere(ev => string.Equals(ev.tagForTrigger, triggerNextTag, StringComparison.Ordinal));
        }
        return triggeredChainCache;
    }

    public EventDefinition ChainFromEvent => chainFrom;
    public bool HasExclusivePath =>
        chainExclusiveTags.root.Exists() && chainExclusiveTags.branch.Exists();
    public string PathRootAndBranch => chainExclusiveTags.RootAndBranch;
    public string PathRoot => chainExclusiveTags.root;
    public string PathBranch => chainExclusiveTags.branch;

    public override string ToString()
    {
        return name;
    }

    /// <summary>
    /// Fate chaining happens when the event asks for it or when the config forces it for every
    /// event.
    /// </summary>
    public bool WillFateChain => FateChaining || GConfig.I.AlwaysFateChainEvents;

    #endregion Chain

    protected override string TextSuffix => "e_";

    #region Class

    /// <summary>
    /// Treats the first entry of classes as the main class, so these two methods need a non-empty
    /// list. GetSecondaryClass returns null when there are fewer than two classes.
    /// </summary>
    public bool HasMainClass(EventClass ec)
    {
        return classes[0] == ec;
    }
    
    public EventClass GetMainClass()
    {
        return classes[0];
    }
    
    public EventClass GetSecondaryClass()
    {
        return classes.Count <= 1? null : classes[1];
    }
    
    public bool HasClass(EventClass ec)
    {
        return classes.Contains(ec);
    }
    
    public void AddClass(EventClass ec)
    {
        classes.Add(ec);
    }

    public bool HasSomeScaleConditions()
    {
        return scaleConditions != null && scaleConditions.Count > 0;
    }

    /// <summary>
    /// Only minValue is checked, and an empty list returns true.
    /// </summary>
    public bool ScaleConditionsAreZero()
    {
        for (int i = 0; i < scaleConditions.Count; i++)
        {
            if (scaleConditions[i].minValue != 0)
                return false;
        }

        return true;
    }
    
    #endregion Class

    /// <summary>
    /// Fake events unlock nothing else. Chained events flagged unlockedWithChain are unlocked
    /// first: Direct, then Relative, then Logical. After that come definitions referenced by the
    /// logic prefab's effects, creature-spawn animations and new-creature selectors, and finally
    /// every trait.
    /// </summary>
    protected override void SetUnlocked_Internal()
    {
        if (isFake)
            return;

        // When an event is unlocked, the direct chained events are unlocked too (without setting them encountered/known).
        List<EventDefinition> _chainedEvents = GetChainedEventsBy(EventChainType.Direct, true);
        for (var i = 0; i < _chainedEvents.Count; i++)
        {
            var chainedEvent = _chainedEvents[i];
            Game.I.unlocksHandler.DirectUnlock(chainedEvent);
        }

        // Reusing the cache clears the Direct results, which is why the previous loop must finish
        // before this call.
        _chainedEvents = GetChainedEventsBy(EventChainType.Relative, true);
        for (var i = 0; i < _chainedEvents.Count; i++)
        {
            var chainedEvent = _chainedEvents[i];
            Game.I.unlocksHandler.DirectUnlock(chainedEvent);
        }

        _chainedEvents = GetChainedEventsBy(EventChainType.Logical, true);
        for (var i = 0; i < _chainedEvents.Count; i++)
        {
            var chainedEvent = _chainedEvents[i];
            Game.I.unlocksHandler.DirectUnlock(chainedEvent);
        }

        // Effect - Unlock all the mechanics we have effects of, through unlocking the pertinent event
        EventLogic prefab = EventLogicPrefab;
        // Searches the whole prefab hierarchy. Only the five effect types tested below add
        // unlocks; any other effect is ignored.
        EventEffect[] _eventEffects = prefab.GetComponentsInChildren<EventEffect>();
        foreach (var effect in _eventEffects)
        {
            if (effect is SetVIPEffect)               { SetVIPEffect z = (SetVIPEffect)effect;                    if (z.vipDefinition != null) { Game.I.unlocksHandler.DirectUnlock(z.vipDefinition); } }
            else if (effect is MorphTerrainEffect)    { MorphTerrainEffect z = (MorphTerrainEffect)effect;        if (z.def != null) { Game.I.unlocksHandler.DirectUnlock(z.def); } }
            else if (effect is SpecialStateBuildingEffect)    { SpecialStateBuildingEffect z = (SpecialStateBuildingEffect)effect;                  Game.I.unlocksHandler.DirectUnlock(z.bssDef); }
            else if (effect is SpecialStateCreatureEffect)    { SpecialStateCreatureEffect z = (SpecialStateCreatureEffect)effect;                  Game.I.unlocksHandler.DirectUnlock(z.cssDefinition); }
            else if (effect is SpecialStatePipoEffect)    { SpecialStatePipoEffect z = (SpecialStatePipoEffect)effect;                  if (z.cssDef != null) { Game.I.unlocksHandler.DirectUnlock(z.cssDef); } }
         }
        // Also animations that spawn creatures
        var anims = prefab.GetComponentsInChildren<SpawnCreatureMiniAnimation>();
        foreach (var anim in anims)
        {
            if (anim.spawnParameters != null && anim.spawnParameters.creatureDefinition != null)
                Game.I.unlocksHandler.DirectUnlock(anim.spawnParameters.creatureDefinition);
        }

        // Among selectors, only NewCreatureEventSelector references a definition to unlock, and
        // only when its creature is set.
        EventSelector[] _events = prefab.GetComponentsInChildren<EventSelector>();
        foreach (var _event in _events)
        {
            if (_event is NewCreatureEventSelector)
            {
                NewCreatureEventSelector newCreatureEvent = (NewCreatureEventSelector) _event;
                if (!newCreatureEvent.creatureDefinition.IsNull())
                    Game.I.unlocksHandler.DirectUnlock(newCreatureEvent.creatureDefinition);
            }
        }

        // The event traits are all encountered/known by arriving at the event
        // Traits of type Mechanics or Info should be set inside the editor
        for (int i = 0; i < traits.Length; i++)
        {
            // Every listed trait is unlocked directly, so traits must be a non-null array.
            var trait = traits[i];
            Game.I.unlocksHandler.DirectUnlock(trait);
        }
    }

    // Normally called by the event logic when the effects are activated
    protected override void SetEncountered_Inner()
    {
        // Forwards the encounter to the merge target only for Agepedia merges. The
        // null-conditional call skips it if the target ID resolves to nothing.
        if (IsMergedWithOtherEvent && !IsMergedInSelectionOnly)
        {
            EventDefinition eventDefinition = DefinitionsHelper.GetDefinitionByID<EventDefinition>(mergedWithEventID);
            eventDefinition?.SetEncountered();
        }
        
        // Get all the traits, as we will set encountered the rest of the event traits.
        if (AllTraits.isSet)
        {
            for (int i = 0; i < AllTraits.r.Count; i++)
            {
                AllTraits.r[i].trait.SetEncountered();
            }
        }
    }

    /// <summary>
    /// Gives the base class this event's own trait array as its default traits.
    /// </summary>
    protected override TraitDefinition[] DefaultTraits => traits;

    #region Icons

    public Sprite DurationIcon => SpritesHandler.Instance.GetIcon(Duration);
    
    public Sprite NatureIcon
    {
        get
        {
            // Starts from the icon for AgepediaNature; Boon events are swapped to the general
            // "boon" icon. The result is cached after the first access.
            if (natureIcon_Cached.isNull)
            {
                var icon = SpritesHandler.Instance.GetIcon(AgepediaNature);
                
                if (IsBoon)
                    icon = SpritesHandler.Instance.GetGeneralIcon("boon");

                natureIcon_Cached.Set(icon);
            }

            return natureIcon_Cached.reference;
        }
    }
    
    /// <summary>
    /// A boon is a lucky event that appears only as a boss.
    /// </summary>
    public bool IsBoon => BossExclusive && IsLucky();

    public Sprite NatureIcon2X
    {
        get
        {
            // Unlike NatureIcon, this uses the raw Nature with a "_2x" suffix, so a boon still
            // shows its lucky icon here.
            if (natureIcon2x_Cached.isNull) natureIcon2x_Cached.Set( SpritesHandler.Instance.GetIcon(Nature,"_2x"));
            return natureIcon2x_Cached.reference;
        }
    }

    public Sprite SeverityIcon => SpritesHandler.Instance.GetIcon(Severity);

    public Sprite PreventableIcon =>
        IsPreventable ? SpritesHandler.Instance.GetGeneralIcon("preventable") : SpritesHandler.Instance.GetGeneralIcon("unpreventable");

    #endregion Icons

    #region Next
    
    /// <summary>
    /// Requires nextEvents to be a non-null array.
    /// </summary>
    public bool CanNextChain => nextEvents.Length > 0;

    #endregion
    
    // Is using values and not percentages, not good for balance
    public bool HasStrongEffects
    {
        // Loads the logic prefab if needed and returns true as soon as any child effect reports
        // IsStrongEffecting.
        get
        {
            var ls = EventLogicPrefab.GetComponentsInChildren<EventEffect>();
            foreach (var effect in ls)
            {
                if (effect.IsStrongEffecting)
                    return true;
            }

            return false;
        }
    }

    public bool IsMinor => Nature == EventNature.Minor;

    public bool IsMajor => !IsMinor;



    #region UI Tooltip

    // NOTE Here to handle the tooltip in AgePedia
    public SelectionResult PotentialSelectionResult
    {
        // Reads only a selector on the prefab's root object, not its children. Without one, an
        // empty SelectionResult is returned.
        get
        {
            // We assume there's at least 1 and 1 only event selector
            var selector = EventLogicPrefab.GetComponent<EventSelector>();
            return selector != null? SelectionResultFromSelector(selector, selector.NumberText) : new SelectionResult();
        }
    }
    
    /// <summary>
    /// The first parameter is the "selector_combo" text built from the number, the filters and the
    /// type. The selector's own tooltip parameters follow it, so they sit at positions 1 onward
    /// when selector.Key is formatted.
    /// </summary>
    public static SelectionResult SelectionResultFromSelector(EventSelector selector, string numberText)
    {
        // BUILD THE LIST OF PARAMS (+ IsPlural)
        List<string> selectionParams = new List<string>();
        bool isPlural = selector.IsPlural;

        // FIRST PARAM SHOULD BE THE COMBINED STRING => THEN CHECK IF DAMAGE EFFECT. NEEDS IT
        string strToAdd = LocalizationEngine.GetText("selector_combo", numberText, selector.GetFiltersText(isPlural), selector.TypeText);
        selectionParams.Add(strToAdd);

        // BUILD THE LIST OF PARAMS
        if (selector.TooltipParams != null)
            selectionParams.AddRange(selector.TooltipParams);

        LocKey eventLocKey = new LocKey(selector.Key, selectionParams.ToArray());

        if (EffectRecapUI.VERBOSE_SELECTION_RESULT)
            Debug.LogError("SELECTION RESULT (PotentialSelectionResult EventDef) TargetsText: " + eventLocKey.Text);

        return new SelectionResult
        {
            TargetsText = eventLocKey.Text,
            IsPlural = selector.IsPlural
        };
    }

    #endregion UI Tooltip

    /// <summary>
    /// Returns TEST_THREAT with a warning when the test flag is on or there is no incoming
    /// prediction with an event class. Next, a positive ArrivalStrength cached on the prediction's
    /// save data is used, since 0 means nothing is cached. Otherwise the strength is measured from
    /// the prediction's scale as an absolute value, with lucky events measured on their own basis.
    /// </summary>
    public int CurrentThreatForParametric
    {
        get
        {
            EventPrediction incomingPrediction = Game.I.eventController.incomingPrediction;
            if (USE_TEST_THREAT || (incomingPrediction == null || incomingPrediction.eventClass == null))
            {
                var result = TEST_THREAT;
                Debug.LogWarning($"[THREAT] No incoming pred or event class null. Threat set to {result} for TESTING");
                return result;
            }
            
            // If cached from LoadIncoming
            if (incomingPrediction.saveData.ArrivalStrength > 0)
                return incomingPrediction.saveData.ArrivalStrength;
            
            return Mathf.Abs(Game.I.scalesHandler.StrengthMeasuredFromDangerOrThreat(incomingPrediction.ScaleDef, incomingPrediction, IsLucky()));
        }
    }

    /// <summary>
    /// Only major, non-lucky events with a nature other than None, that cannot appear as minor,
    /// scale with village size.
    /// </summary>
    public bool AffectedByVillageSize => !IsMinor && !CanBeMinor && Nature != EventNature.Lucky && Nature != EventNature.None;

    public bool ShowLevel => !IsBoon;

    /// <summary>
    /// Main condition or effect who has its value as
    /// Tier -> CurrentDanger (Risks) -or-
    /// Strength -> CurrentThreat (Parametric)
    /// </summary>
    public bool IsParameteric
    {
        // Choice events are searched across all child components, because their selectors are not
        // linked on the logic. Every event then checks the prefab's Selectors and Effects. A
        // threat-based selector or a threat-based ResourceAtPipoEffect makes the event parametric.
        get
        {
            // NOTE Selectors are not linked in ChoiceEvent logic
            if (IsChoice())
            {
                var selectors = EventLogicPrefab.GetComponentsInChildren<EventSelector>().Any(x => x.threatBased);
                if (selectors)
                    return true;

                var effects = EventLogicPrefab.GetComponentsInChildren<EventEffect>().Any(x => x is ResourceAtPipoEffect z && z.threatBased);
                if (effects)
                    return true;
            }

            var selectors2 = EventLogicPrefab.Selectors.Any(x => x.threatBased);
            if (selectors2)
                return true;
            
            var effects2 = EventLogicPrefab.Effects.Any(x => x is ResourceAtPipoEffect z && z.threatBased);
            if (effects2)
                return true;

            return false;
        }
    }
    
        /// <summary>
        /// Set minimum level for the event.
        /// </summary>
        public int MinLevel
        {
            // Starts at MinStrength, using 1 when that is 0. Season events use the current year
            // instead, again with 0 raised to 1. Boons use the first condition's raw minValue.
            get
            {
                int returnValue = MinStrength > 0 ? MinStrength : 1;
                
                if (IsSeason())
                {
                    returnValue = Game.I.yearController.GetCurrentYear();
                    if (returnValue == 0) returnValue = 1;
                }
                else if (IsBoon)
                {
                    returnValue = scaleConditions[0].minValue;
                }
                
                return returnValue;
            }
        }

        /// <summary>
        /// Set maximum level for the event.
        /// </summary>
        public int MaxLevel => IsSeason()? 3 : MaxStrength;

        /// <summary>
        /// Get the min or max level and build tooltip text from it
        /// </summary>
        public bool ShowSingleLevel => !IsSeason() && (MinLevel == MaxLevel || !IsParameteric ||  IsBoon);

        #region UI Tooltip

        // NOTE Here to handle the tooltip in effect recaps
        public LocKey SelectionLocKey()
        {
            // Unlike SelectionResultFromSelector, the number text itself is the first parameter
            // here, with tooltip parameters after it. Without a root selector, an empty key is
            // returned.
            var selector = EventLogicPrefab.GetComponent<EventSelector>();
            if (selector != null)
            {
                var list = new List<String>();
                list.Add(selector.NumberText);
                if (selector.TooltipParams != null)
                    list.AddRange(selector.TooltipParams);

                return new LocKey(selector.Key, list.ToArray());
            }
            return new LocKey("");
        }
        
        #endregion UI Tooltip

        #region Trait

        /// <summary>
        /// Casts every trait in AllTraits to EventTrait, so all of them must be event traits or the
        /// cast throws.
        /// </summary>
        public bool HasTag(EventTag eventTag)
        {
            foreach (var traitDef in AllTraits.r)
            {
                if (((EventTrait)traitDef.trait).eventTag == eventTag)
                    return true;
            }

            return false;
        }

        #endregion Trait
        
        #region OLD "Selecting Possible"

        /// <summary>
        /// Prepares the game state so this event can be tested. Each scale condition not tied to
        /// the "any" class is set to its minValue. Then every selector, constraint and effect in
        /// the prefab may add its own test constraints, and pips are spawned until requiredMinPips
        /// workable pips exist; none are spawned if enough already exist.
        /// </summary>
        public void TestAddConstraints()
        {
            var ec = EventController.LoadEventLogicPrefab(this);
            if (ec == null)
                return;
            
            // This local shadows the field and reads the conditions from the loaded prefab's own
            // definition.
            var scaleConditions = ec.GetComponent<EventLogic>().eventDefinition.scaleConditions;
            for (int i = 0; i < scaleConditions.Count; i++)
            {
                ScaleCondition c = scaleConditions[i];
                if (c.scale.eventClass.isAny)
                    continue;

                Game.I.scalesHandler.SetFlowValue(c.scale, c.minValue);
            }

            var selectors = ec.GetComponentsInChildren<EventSelector>();
            foreach (var s in selectors)
            {
                if (s.TestAddConstraints())
                    Debug.Log("Test added constraints for selector: " + s.GetType().Name);
            }

            var constraints = ec.GetComponentsInChildren<EventConstraint>();
            foreach (var constraint in constraints)
            {
                if (constraint.TestAddConstraints())
                    Debug.Log("Test added constraints for constraint: " + constraint.GetType().Name);
            }
            
            var effects = ec.GetComponentsInChildren<EventEffect>();
            foreach (var e in effects)
            {
                if (e.TestAddConstraints())
                    Debug.Log("Test added constraints for effect: " + e.GetType().Name);
            }

            // Spawn pips
            {
                int numPipsToAdd = requiredMinPips - Game.I.pipsHandler.NWorkablePips;
                for (int i = 0; i < numPipsToAdd; i++)
                {
                    Game.I.pipsHandler.SpawnNewPip(true);
                }
            }
        }

        /// <summary>
        /// Checks the eDef argument, not this instance. Every condition must hold with both bounds
        /// inclusive, so a value of 5 fails a condition with MinThreat 2 and MaxThreat 4. An empty
        /// condition list passes.
        /// </summary>
        public bool IsEventInsideConditionRange(ScalesHandler scalesHandler, EventDefinition eDef)
        {
            for (int i = 0; i < eDef.scaleConditions.Count; i++)
            {
                ScaleCondition condition = eDef.scaleConditions[i];
                int value = scalesHandler.GetRawAndCounterProductiveValue(condition.scale);                
                int minThreat = condition.MinThreat;
                int maxThreat = condition.MaxThreat;
            
                if (value < minThreat || value > maxThreat)
                    return false;
            }

            return true;
        }
        
        
        
        #endregion OLD "Selecting Possible"

        /// <summary>
        /// If any pip selector can target anybody, the wider pool of selectable pips is counted.
        /// Fewer than requiredMinPips fails with a message in checkErrorStr.
        /// </summary>
        public bool BaseConstraintsAreValid(out string checkErrorStr)
        {
            checkErrorStr = "";

            bool eventTargetsAnyone = EventLogicPrefab.Selectors.Any(x => x is PipoEventSelector z && z.canTargetAnybody);
            if (Game.I.pipsHandler.GetAllSelectablePipsForEvents(eventTargetsAnyone).Count < requiredMinPips)
            {
                checkErrorStr = $"Requires {requiredMinPips} pips selectable for events";
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Weather durations count as temporary only when EventController.WeatherThreatTemporary is
        /// on. Temporary and Season always count, and Permanent, instant and choice durations never
        /// do.
        /// </summary>
        public static bool ThreatIsTemporary(EventDuration d)
        {
            if (!EventController.WeatherThreatTemporary && (d == EventDuration.Weather || d == EventDuration.WeatherShort))
                return false;
            
            switch (d)
            {
                case EventDuration.Temporary:
                case EventDuration.Season:
                case EventDuration.Weather:
                case EventDuration.WeatherShort:
                    return true;
                default:
                    return false;
            }
        }
        
        [Serializable]
        public class SaveData
        {
            /// <summary>
            /// A positive value is the number of hot turns left, a negative value is the number of
            /// cooldown turns left, and 0 is neutral. UpdateHotness moves it one step toward zero
            /// per call; for example, a cooldown of 3 goes -3, -2, -1, 0.
            /// </summary>
            public int hotness;
            /// <summary>
            /// Byte flags where 1 means true and 0 means false, read by HasArrivedOnce and
            /// IsChainLocked.
            /// </summary>
            public byte arrivedOnce;
            public byte isChainLocked;
            
            #region Chain Locked
            
            public bool IsChainLocked() => isChainLocked == 1;
            
            public void SetRelativeChainLocked()
            {
                isChainLocked = 1;
            }
            
            public void SetRelativeChainUnlocked()
            {
                isChainLocked = 0;
            }
            
            public void SetHot()
            {
                hotness = (byte) GConfig.I.eventHotnessTurns;
            }
            
            public void SetCold()
            {
                hotness = -GConfig.I.eventCooldownTurns;
            }
            
            public void UpdateHotness()
            {
                if (this.hotness > 0)
                {
                    this.hotness--;
                }
                else if (this.hotness < 0)
                {
                    this.hotness++;
                }
            }

            public bool HasArrivedOnce => arrivedOnce == 1;
            
            #endregion
        }
}
