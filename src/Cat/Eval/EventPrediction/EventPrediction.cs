/*
 * Tracks one upcoming event: how many turns remain before it arrives, its class, its nature and,
 * when known, the exact EventDefinition. Most state lives in saveData, and the properties read and
 * write through it so that a save captures it. The only link to another prediction in a chain is
 * kept as a runtime reference, and InitPostLoad rebuilds that reference from a stored UID. Other
 * code counts the prediction down with Countdown, fires it when ShouldTrigger is true, and then
 * marks it passed and later fulfilled or prevented. Many getters answer display and rule
 * questions: icons, vision range, whether it can be prevented and whether it is mortal.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class EventPrediction
{
    /// <summary>
    /// Copies only turns, class, event, nature, the apocalyptic flag and prediction type into the
    /// fresh saveData created by the field initializer. UID, chain links, choicePath, passed or
    /// completed flags, RndScaleDef and EventLogic are not carried over.
    /// </summary>
    public EventPrediction(EventPrediction other)
    {
        turnsBeforeArrival = other.turnsBeforeArrival;
        eventClass = other.eventClass;
        Event = other.Event;
        nature = other.nature;
        apocaliptic = other.apocaliptic;
        saveData.predType = other.saveData.predType;
    }
    /// <summary>
    /// Takes the class and nature from the definition, so PredictedAlsoTheEvent is true from the
    /// start.
    /// </summary>
    public EventPrediction(int turnsBeforeArrival, EventDefinition _event, PredictionType predType)
    {
        this.turnsBeforeArrival = turnsBeforeArrival;
        eventClass = _event.GetMainClass();
        Event = _event;
        nature = _event.Nature;
        saveData.predType = predType;
    }

    /// <summary>
    /// Leaves Event null, so names, risk and preventability checks fall back to eventClass and the
    /// nature flags until an event is assigned.
    /// </summary>
    public EventPrediction(int turnsBeforeArrival, EventClass eventClass, EventNature eventNature, PredictionType predType)
    {
        this.turnsBeforeArrival = turnsBeforeArrival;
        this.eventClass = eventClass;
        this.nature = eventNature;
        Event = null;
        this.saveData.predType = predType;
    }

    /// <summary>
    /// Parameterless constructor for deserialization; all values come from the default saveData.
    /// </summary>
    public EventPrediction() { }

    //chain runtime data - should not overlap serialized data
    private EventPrediction _chainedFromPrediction;

    /// <summary>
    /// Random scale picked by ScaleDef for an ANY-class prediction that has no parent. It is cached
    /// here so that later reads return the same scale.
    /// </summary>
    public ScaleDefinition RndScaleDef;
    /// <summary>
    /// Backing store for most properties below; the ISaveData view exposes the same instance.
    /// </summary>
    public PredictionSaveData saveData = new PredictionSaveData();
    public ISaveData SaveData { get { return saveData; } }

    /// <summary>
    /// While this stays true, IsPreventableWithoutGoodOutcome returns false for every prediction.
    /// </summary>
    static private bool CIRCUMSTANTIAL_GENERATE_LUCKY_EVENTS = true;

    /// <summary>
    /// Run after loading, once the controller can resolve UIDs. If the lookup returns null, the
    /// setter resets chainedFromUID and ChainDepth to 0, so the parent must be resolvable first.
    /// </summary>
    public void InitPostLoad()
    {
        ChainedFromPrediction = EventController.Instance.GetPredictionByUID(saveData.chainedFromUID);
    }

    /// <summary>
    /// Children copy saveData.UID when they are chained, so register the UID before any prediction
    /// chains from this one.
    /// </summary>
    public void RegisterUID()
    {
        saveData.UID = UIDs.Get();
    }

    /// <summary>
    /// One factory shared by all predictions, which hands out the UIDs used for chain lookups.
    /// </summary>
    public static UIDFactory UIDs = new UIDFactory();

    public EventClass eventClass;   // class of event that will be generated
    public EventDefinition Event;
    public EventLogic EventLogic;

    public int turnsBeforeArrival
    {
        get { return saveData.turnsBeforeArrival; }
        set { saveData.turnsBeforeArrival = value; }
    }

    public EventNature nature
    {
        get { return saveData.nature; }
        set { saveData.nature = value; }
    }
     
    /// <summary>
    /// A lucky event is shown as Risk until it arrives, hiding its good nature; otherwise this is
    /// the stored nature.
    /// </summary>
    public EventNature IncomingNature
    {
        get { return IsLucky() ? EventNature.Risk : nature; }
    }


    public bool apocaliptic
    {

        get { return saveData.apocaliptic; }
        set
        {
            saveData.apocaliptic = value;
        }
    }

    /// <summary>
    /// The setter keeps the serialized link consistent: chainedFromUID and a ChainDepth of parent +
    /// 1 (root 0 gives 1, its child 2), or both reset to 0 when the value is null.
    /// </summary>
    public EventPrediction ChainedFromPrediction
    {
        get { return _chainedFromPrediction; }
        set
        {
            _chainedFromPrediction = value;
            if (_chainedFromPrediction != null)
            {
                saveData.chainedFromUID = _chainedFromPrediction.saveData.UID;
                saveData.ChainDepth = _chainedFromPrediction.saveData.ChainDepth + 1;
            }
            else
            {
                saveData.chainedFromUID = 0;
                saveData.ChainDepth = 0;
            }
        }
    }

    public bool cannotChain
    {
        get { return saveData.cannotChain; }
        set { saveData.cannotChain = value; }
    }

    /// <summary>
    /// Resolves which scale the prediction belongs to. A concrete class gives its own scale. An ANY
    /// class walks up the chain to the parent's scale, and only a root ANY prediction falls back to
    /// a random gameplay scale.
    /// </summary>
    public ScaleDefinition ScaleDef
    {
        get
        {
            if (eventClass.isAny)
            {
                if (ChainedFromPrediction == null)
                {
                    if (RndScaleDef)
                    {
                        return RndScaleDef;
                    }
                    ScaleDefinition rndScale = RandomUtilities.ChooseOne(Game.I.scalesHandler.GameplayScales);
                    Debug.LogWarning("ANY prediction without a 'from': we randomly choose domain " + rndScale.name);
                    RndScaleDef = rndScale;
                    return rndScale;
                }
                else
                {
                    return ChainedFromPrediction.ScaleDef;
                }
            }
            return eventClass.scale;
        }
    }

    public int dayOfArrival
    {
        get { return saveData.dayOfArrival; }
        set { saveData.dayOfArrival = value; }
    }

    /// <summary>
    /// Before arrival this is today plus the remaining turns (day 10 with 3 left gives 13). Once
    /// the prediction is passed, turnsBeforeArrival no longer describes the arrival, so the
    /// recorded day is used instead.
    /// </summary>
    public int PredictedArrivalTurn
    {
        get
        {
            if (IsPassed())
            {
                // the event arrives today,
                return DayOfArrival;
            }
            else
            {
                return Game.CurrentDay + turnsBeforeArrival;
            }
        }
    }

    /// <summary>
    /// True when the arrival, shifted by dayOffset, lies no more than the configured threshold
    /// beyond vision range. For example, offset 1, 5 turns left, vision 3 and threshold 2 give
    /// (1+5)-3 = 3 &gt; 2, which is false.
    /// </summary>
    public bool GetArrivesInVisionRangePlusDelta(int dayOffset = 0)
    {
        if (!NotYetArrived) return false;
        return (dayOffset + turnsBeforeArrival) - VisionPredictionTurns <= GConfig.I.ThresholdForRndPredictions;
    }
    /// <summary>
    /// A prediction already shown stays in range even if its vision turns shrink; one that has
    /// arrived never is.
    /// </summary>
    public bool ArrivesInVisionRange
    {
        get
        {
            return (NotYetArrived && (turnsBeforeArrival - VisionPredictionTurns <= 0 || saveData.shown));
        }
    }

    public int VisionPredictionTurns
    {
        get { return saveData.visionTurns; }
    }

    /// <summary>
    /// Priority is boss first, then omens when SEPARATE_OMENS is on, then the general value.
    /// VisionPredictionTurns reads the stored saveData.visionTurns, not this default.
    /// </summary>
    public int DefaultVisionPredictionTurns
    {
        get
        {
            if (Boss)
                return GConfig.BossPredictionTurns;
            if (EventController.SEPARATE_OMENS && IncomingNature == EventNature.ScaleFlow)
                return GConfig.OmenPredictionTurns;
            return GConfig.PredictionTurns;
        }
    }

    /// <summary>
    /// Called once per turn; ShouldTrigger only matches when exactly 0 is reached, so a count below
    /// 0 does not trigger.
    /// </summary>
    public void Countdown()
    {
        turnsBeforeArrival--;
    }

    public bool ShouldTrigger()
    {
        return turnsBeforeArrival == 0;
    }

    public bool PredictedAlsoTheEvent()
    {
        return ObjectUtils.NotNull(Event);
    }

    /// <summary>
    /// Requires a concrete event; a prediction holding only a class and nature is never lucky.
    /// </summary>
    public bool IsLucky()
    {
        return ObjectUtils.NotNull(Event) && Event.IsLucky();
    }

    public int DayOfArrival
    {
        get { return dayOfArrival; }
    }

    /// <summary>
    /// Mortal outranks every other type, so a mortal boss or apocalyptic prediction still gets the
    /// "mortal" name.
    /// </summary>
    public string IncomingVisionTypeName
    {
        get
        {
            if (this.Mortal)
                return "mortal";
            else
                return IncomingVisionTypeNameNoMortal;
        }
    }
    /// <summary>
    /// Checks run in order and the first match wins. For example, a boss during the Santa elder
    /// returns "christmas" before the apocalyptic or boss checks are reached. The fallback builds
    /// "nature_" plus the lowercased IncomingNature name.
    /// </summary>
    public string IncomingVisionTypeNameNoMortal
    {
        get
        {
            if (this.PredictionType == PredictionType.ApocalypticMini)
            {
                return "apoc_mini";
            }
            if (this.Boss && Game.ElderH.IsCurrent(ElderID.Santa))
            {
                return "christmas";
            }
            if (this.IncomingNature == EventNature.Apocalyptic)
            {
                return "apoc_event";
            }
            if (this.Boss)
                return "boss";
            if (this.PredictionType == PredictionType.Circumstantial)
                return "circumstantial";
            if (this.PredictionType == PredictionType.Omen)
                return "nature_risk_incoming";
            if (this.IsPassed() && IsLucky())
            {
                return "lucky";
            }
            return "nature_" + this.IncomingNature.ToString().ToLower();
        }
    }

    public Sprite IncomingVisionIcon
    {
        get
        {
            return SpritesHandler.Instance.GetGeneralIcon(IncomingVisionTypeName);
        }
    }

    public Sprite IncomingVisionIcon2x
    {
        get
        {
            return SpritesHandler.Instance.GetGeneralIcon(IncomingVisionTypeName + "_2x");
        }
    }

    /// <summary>
    /// Icon after arrival: lucky and ScaleFlow use the nature key, risk events use the duration
    /// icon, and the rest reuse the vision icon. Because IncomingNature maps lucky to Risk, a lucky
    /// event resolves to "nature_risk_2x".
    /// </summary>
    public Sprite ArrivedIcon2x()
    {
        if (IsLucky())
        {
            return SpritesHandler.Instance.GetGeneralIcon("nature_" + IncomingNature.ToString().ToLower() + "_2x");
        }
        if (IncomingNature == EventNature.ScaleFlow)
        {
            return SpritesHandler.Instance.GetGeneralIcon("nature_" + IncomingNature.ToString().ToLower() + "_2x");
        }
        if (IsRisk())
            return DurationIcon2x;
        return IncomingVisionIcon2x;
    }

    /// <summary>
    /// Same choice as ArrivedIcon2x, at normal size.
    /// </summary>
    public Sprite ArrivedIcon()
    {
        if (IsLucky())
        {
            return SpritesHandler.Instance.GetGeneralIcon("nature_" + IncomingNature.ToString().ToLower());
        }
        if (IncomingNature == EventNature.ScaleFlow)
        {
            return SpritesHandler.Instance.GetGeneralIcon("nature_" + IncomingNature.ToString().ToLower());
        }
        return IsRisk() ? DurationIcon : IncomingVisionIcon;
    }
    public bool Continuous
    {
        get { return EventDefinition.IsContinuous(Duration); }
    }
    /// <summary>
    /// For choice events, the duration depends on the choice made. Lucky choices count as
    /// InstantGood and unchosen ones as Instant; otherwise the event's logic prefab is loaded and
    /// the choice stored at saveData.choicePath supplies the duration.
    /// </summary>
    public EventDuration Duration
    {
        get
        {
            if (!PredictedAlsoTheEvent())
            {
                Debug.LogError("Prediction " + GetAvailableName() + " has NO event, cannot determine duration!");
                return EventDuration.Instant;
            }
            EventDuration res = Event.Duration;
            if (Event.isChoice)
            {
                if (IsLucky())
                    return EventDuration.InstantGood;

                if (!HasChosenChoice())
                {
                    return EventDuration.Instant;
                }
                var eventLogicPrefab = EventController.LoadEventLogicPrefab(Event);
                var eLogic = eventLogicPrefab.GetComponent<EventLogic>();
                EventChoice eC = eLogic.GetChoice(saveData.choicePath);
                res = eC.Duration;
            }

            return res;
        }
    }

    private bool HasChosenChoice()
    {
        return !string.IsNullOrEmpty(saveData.choicePath);
    }

    public Sprite DurationIcon
    {
        get { return SpritesHandler.Instance.GetIcon(Duration, ""); }
    }
    public Sprite DurationIcon2x
    {
        get { return SpritesHandler.Instance.GetIcon(Duration, "_2x"); }
    }

    /// <summary>
    /// Needs a concrete Event. While the event is active it reports the full LastingTurns;
    /// otherwise it subtracts the remainingTurns captured in AssignLogic, so 4 lasting and 1
    /// remaining give 3.
    /// </summary>
    public float TurnsDuration
    {
        get
        {
            if (Game.I.eventController.IsInActiveEvents(Event))
            {
                return Event.LastingTurns;
            }
            return Event.LastingTurns - saveData.remainingTurns;
        }
    }

    /// <summary>
    /// Two-step destiny: InitDestiny marks the prediction as destiny but undefined, and
    /// DefineDestiny later completes it, which moves it from IsUndefinedDestiny to
    /// IsDefinedDestiny.
    /// </summary>
    public void InitDestiny()
    {
        Destiny = true;
        DestinyDefined = false;
    }

    public void DefineDestiny()
    {
        DestinyDefined = true;
    }

    public bool Destiny
    {
        get { return saveData.destiny; }
        set { saveData.destiny = value; }
    }

    public bool DestinyDefined
    {
        get { return saveData.DestinyDefined; }
        set { saveData.DestinyDefined = value; }
    }

    public bool IsUndefinedDestiny
    {
        get { return Destiny && !DestinyDefined; }
    }
    public bool IsDefinedDestiny
    {
        get { return Destiny && DestinyDefined; }
    }
    public bool NotYetArrived
    {
        get { return turnsBeforeArrival > 0; }
    }

    public bool Boss { get { return this.PredictionType == PredictionType.Boss; } }

    /// <summary>
    /// True under either global debug flag, or for apocalyptic predictions; everything else is
    /// treated as non-deterministic.
    /// </summary>
    public bool IsDeterministic
    {
        get
        {
            if (PredictionBattleHandler.ALL_EVENTS_DETERMINISTIC)
            {
                return true;
            }
            if (Boss && PredictionBattleHandler.BOSS_IS_DETERMINISTIC)
            {
                return true;
            }
            if (apocaliptic)
            {
                return true;
            }

            return false;
        }

    }

    public PredictionType PredictionType { get { return saveData.predType; } }

    /// <summary>
    /// Completed predictions never count. Any prediction currently dispatched to a UI element
    /// counts regardless of day. Otherwise the window runs from today up to, but excluding, today +
    /// vision + 1 + delta: with day 10, vision 3 and delta 0, days 10 to 13 qualify.
    /// </summary>
    public bool IsArrivingSoon(int daysDelta)
    {
        if (Completed)
            return false;

        foreach (IUIPrediction i in Game.I.uiPredictionList.UIPredictions)
        {
            if (i.EventPrediction == this)
                return true; //je suis dispatched
        }

        int predDay = PredictedArrivalTurn;
        if (predDay < Game.CurrentDay)
            return false;
        return predDay < Game.CurrentDay + (VisionPredictionTurns + 1) + daysDelta;
    }

    public bool IsMinor
    {
        get { return this.saveData.predType == PredictionType.Minor; }
    }

    /// <summary>
    /// Prefers the concrete event's name, falls back to the class name, and returns "NOT_SET" when
    /// neither exists.
    /// </summary>
    public string GetAvailableName()
    {
        if (!PredictedAlsoTheEvent() && ObjectUtils.IsNull(eventClass))
            return "NOT_SET";
        return (!PredictedAlsoTheEvent()) ? eventClass.name : Event.name;
    }

    public string GetAvailablePrettyName()
    {
        if (!PredictedAlsoTheEvent() && ObjectUtils.IsNull(eventClass))
            return "NOT_SET";
        return (!PredictedAlsoTheEvent()) ? eventClass.PrettyName : Event.GetPrettyName();
    }

    /// <summary>
    /// The arrival is recorded as the next day, which PredictedArrivalTurn returns once the
    /// prediction is passed.
    /// </summary>
    public void RegisterArrivalDay()
    {
        dayOfArrival = Game.CurrentDay + 1;
    }

    public void SetPassed()
    {
        saveData.passed = true;
    }

    public bool IsPassed()
    {
        return saveData.passed;
    }

    public bool Completed
    {
        get { return saveData.completed; }
    }
    /// <summary>
    /// Both outcomes set completed; only fulfilled tells them apart.
    /// </summary>
    public void SetFulfilled()
    {
        saveData.completed = true;
        saveData.fulfilled = true;
    }

    public void SetPrevented()
    {
        saveData.completed = true;
        saveData.fulfilled = false;
    }

    /// <summary>
    /// Reads only fulfilled and not completed, so check Completed first to tell a prevented
    /// prediction from a pending one.
    /// </summary>
    public bool WasCompletelyPrevented()
    {
        return !saveData.fulfilled;
    }

    public bool WasFulfilled()
    {
        return saveData.fulfilled;
    }

    public override string ToString()
    {
        return string.Format("{0}({1} days left, at day {2})",
			this.Event != null ? this.Event.name : this.eventClass.name + "(??? - )"
			, this.turnsBeforeArrival, this.PredictedArrivalTurn);
    }

    /// <summary>
    /// An arrival-day instance is one at zero turns that has not been fulfilled.
    /// </summary>
    public bool IsTodayInstance()
    {
        return turnsBeforeArrival == 0 && !WasFulfilled();
    }

    /// <summary>
    /// These three helpers use the concrete event when there is one and otherwise fall back to the
    /// stored nature or the apocalyptic flag.
    /// </summary>
    bool IsRisk()
    {
        return PredictedAlsoTheEvent() ? Event.IsRisk() : EventDefinition.IsNatureRisk(nature);
    }

    public bool IsWeather()
    {
        return PredictedAlsoTheEvent() && Event.IsWeather();
    }

    bool IsToBe()
    {
        return PredictedAlsoTheEvent() ? Event.Nature == EventNature.ToBe : EventDefinition.IsNatureToBe(nature);
    }

    bool IsApocalyptic()
    {
        return PredictedAlsoTheEvent() ? Event.Severity == EventSeverity.apocalyptic : apocaliptic;
    }

    /// <summary>
    /// As long as CIRCUMSTANTIAL_GENERATE_LUCKY_EVENTS is true, this returns false and the
    /// Circumstantial check is never reached.
    /// </summary>
    public bool IsPreventableWithoutGoodOutcome()
    {
        if (CIRCUMSTANTIAL_GENERATE_LUCKY_EVENTS)
        {
            return false;
        }
        return PredictionType == PredictionType.Circumstantial;
    }

    /// <summary>
    /// Checks run in order and the first match decides: the global config, the event's own flag,
    /// omens, apocalyptic, then the Santa boss. Without a concrete event, IsWeather and IsLucky are
    /// false, so the last line comes down to the Deadly, risk or ToBe nature.
    /// </summary>
    public bool IsPreventable()
    {
        if (GConfig.I.AllEventsArePreventable) 
            return true;

        if (PredictedAlsoTheEvent())
            return Event.IsPreventable;

        if (nature == EventNature.ScaleFlow)
            return false; //omens cannot be prevented

        if (IsApocalyptic())
            return true;

        if (Boss && Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID == (int)(ElderID.Santa))
        {
            return false;
        }

        return nature == EventNature.Deadly || IsWeather() || IsRisk() || IsLucky() || IsToBe();
    }

    /// <summary>
    /// When SCALES_SLEEP_ON_UNPREVENTABLE is set, unpreventable predictions wake no scale;
    /// otherwise scales are matched by ID.
    /// </summary>
    public bool AwakesScale(ScaleDefinition scale)
    {
        if (EventController.SCALES_SLEEP_ON_UNPREVENTABLE && !this.IsPreventable())
            return false; //dont awake scales for unpreventable events 
        return (this.ScaleDef.ID == scale.ID);
    }

    /// <summary>
    /// Dereferences Event, so it only applies to predictions that hold a concrete event.
    /// </summary>
    public bool ShouldBattle()
    {
        if (TConfig.I.SkipScaleBattleUI)
            return false;
        if (Event.IsSeason()) //season cant do battle
            return false;

        if (!Event.IsPreventable)
            return false;

        return true;
    }
    /// <summary>
    /// Links the prediction and the logic both ways and snapshots the remaining turns used by
    /// TurnsDuration. A null logic is logged and leaves the prediction unchanged.
    /// </summary>
    public void AssignLogic(EventLogic eLogic)
    {
        if (eLogic == null)
        {
            Cat.Debug.LogError("Cannot assign eLogic to event prediction. Skipping");
            return;
        }
        saveData.remainingTurns = eLogic.GetRemainingTurns();
        this.EventLogic = eLogic;
        eLogic.Prediction = this;
    }
    /// <summary>
    /// ForcedMortal on the event overrides everything. After that, apocalyptic types, minor
    /// predictions, omens and unpreventable predictions are never mortal, and the rest are mortal
    /// only with Deadly nature.
    /// </summary>
    public bool Mortal
    {
        get
        {
            if (this.PredictedAlsoTheEvent())
            {
                if (Event.ForcedMortal)
                {
                    return true;
                }
            }
            if (this.PredictionType == PredictionType.ApocalypticMini) return false;
            if (this.PredictionType == PredictionType.Apocalyptic) return false;
            if (this.PredictionType == PredictionType.Minor) return false;
            if (IncomingNature == EventNature.ScaleFlow) return false;
            if (!IsPreventable()) return false;

            return nature == EventNature.Deadly;
        }
    }

    /// <summary>
    /// Clamps the arrival strength to the event's MinLevel when it shows a single level, or to
    /// MaxLevel otherwise, and never goes below 1. For example, strength 5 with MaxLevel 3 shows 3,
    /// and strength 0 shows 1.
    /// </summary>
    public int ShownLevel
    {
        get
        {
            int arrivedTurns;
            if (PredictedAlsoTheEvent() && Event.ShowSingleLevel)
            {
                arrivedTurns = Mathf.Min(Event.MinLevel, saveData.ArrivalStrength);
            }
            else if (PredictedAlsoTheEvent())
            {
                //last + arrived should not go beyond max level
                arrivedTurns = Mathf.Min(Event.MaxLevel, saveData.ArrivalStrength);
            }
            else
            {
                arrivedTurns = saveData.ArrivalStrength;
            }
            return Mathf.Max(1, arrivedTurns);
        }
    }

    /// <summary>
    /// Only changes the stored nature; Mortal still applies its own exclusions, such as
    /// unpreventable or minor predictions.
    /// </summary>
    public void CheckConversionToMortal()
    {
        if (!EventController.MortalsPreDefined)
        {
            return; //not changing 
        }

        if (ShouldBeMortal())
        {
            Debug.LogError("Converting to MORTAL: " + this.ToString());
            this.nature = EventNature.Deadly;
        }
    }

    /// <summary>
    /// Allows at most one mortal prediction with a non-apocalyptic nature in the upcoming list; one
    /// found there, this prediction included, blocks conversion. Threat uses the stored arrival
    /// strength once passed, and the live scale threat including the boss before that. Each later
    /// rule applies only when its EventController flag is on.
    /// </summary>
    bool ShouldBeMortal()
    {
        bool alreadyHasMortal = Game.I.eventController.nextPredictionsList
            .Any(x => x.Mortal && x.nature != EventNature.Apocalyptic);
        if (alreadyHasMortal) return false;

        int threat = IsPassed() ? saveData.ArrivalStrength : Game.I.scalesHandler.ThreatWithBoss(this.ScaleDef);

        if (EventController.MaxThreatBecomesMortal && threat >= Config.MAX_SCALE_VALUE)
        {
            return true;
        }

        // A depth of 2 or more means the prediction was chained from a chained prediction.
        if (EventController.LosingChainsBecomesMortal && saveData.ChainDepth >= 2)
        {
            return true;
        }

        ScaleBalance balance = Game.I.scalesHandler.GetBalance(this.ScaleDef);
        if (EventController.LosingEventsInARowBecomesMortal && threat >= EventController.DeadlySkullsRiseAtThreat && balance.saveData.nFailedEventsInARow >= EventController.DeadlyAtFailedInARow)
        {
            return true;
        }

        float dangerValue = Game.I.scalesHandler.GetTotGemValue(this.ScaleDef);
        if (EventController.HighDangerBecomesMortal &&
                dangerValue >= EventDefinition.MAX_DANGER_THRESHOLD)
        {
            return true;
        }

        return false;
    }
}
