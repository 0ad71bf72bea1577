/*
 * Turns rows of design spreadsheets into components on Unity event prefabs. ReadEventChoices walks
 * the "Events - Choices" sheet and loads each event's logic prefab. It creates or reuses a yes/no
 * choice child through AddChoiceBranch, copies the row's effect columns into class-level static
 * fields, and then calls CheckEventEffects. CheckEventConstraints and CheckEventLogic also read
 * static fields (constraint and effect strings) that the caller must fill first, and they add,
 * reconfigure or remove components on the event logic object. Lookups go through shared
 * dictionaries keyed by lowercase prefixed names, which a full read rebuilds with SetupDicts
 * before use.
 */
using Cat;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using static CSVAssetInterpreter;
public partial class CSVAssetInterpreter
{
    #region CSV Event reading

    /// <summary>
    /// Returns the first mechanic, in the dictionary's enumeration order, whose UnlockedElements
    /// contains the given element, or null when none does; the scan is linear over every mechanic.
    /// </summary>
    private static MechanicDefinition FindMechanic(GameElementDefinition ged)
    {
        foreach (MechanicDefinition mdef in mechanic_dict.Values)
        {
            if (mdef.UnlockedElements.Contains(ged))
            {
                return mdef;
            }
        }
        return null;
    }

    private static EventTrait ParseEventTraitFromTag(string tagName)
    {
        // Tag names get the "event_tag_" prefix to form the trait key, e.g. "x" becomes
        // "event_tag_x"; the result is null when SafeGet finds nothing or the entry is not an
        // EventTrait.
        string traitname = "event_tag_" + tagName;

        return traits_dict.SafeGet(traitname) as EventTrait;
    }

    /// <summary>
    /// The three column indices let callers read scale requirements from different column groups of
    /// the same row; the returned condition's scale comes from scales_dict and may be null if the
    /// name is unknown.
    /// </summary>
    private static ScaleCondition ParseScaleCondition(string[,] csvGrid, int i, int CSV_FIELD_SCALE_REQ_VALUE, int CSV_FIELD_SCALE_REQ_VALUE_MAX, int CSV_FIELD_SCALE_REQ_CLASS, bool isBoon)
    {
        ScaleCondition scaleCond = new ScaleCondition();
        string ScaleMinValStr = csvGrid[i, CSV_FIELD_SCALE_REQ_VALUE];
        string ScaleMaxValStr = csvGrid[i, CSV_FIELD_SCALE_REQ_VALUE_MAX];
        // The class name is lowercased before ParseScaleName so that dictionary keys match
        // whatever case the sheet uses.
        string ScaleNameStr = csvGrid[i, CSV_FIELD_SCALE_REQ_CLASS].ToLower();
        ScaleNameStr = ParseScaleName(ScaleNameStr);
        scaleCond.scale = scales_dict.SafeGet(ScaleNameStr);
        // The minimum cell is either a letter code or a number; any other text goes to ParseInt,
        // and ConvertScaleCondition passes that number through unchanged.
        switch (ScaleMinValStr)
        {
            case "X": scaleCond.minValue = Config.MIN_SCALE_VALUE; break; // any threat
            case "A":
                {
                    scaleCond.minValue = Config.MAX_EVENT_WRITTEN_STRENGTH; // MAX_EVENT_WRITTEN_STRENGTH prevents choices wherein the first choice prevents the second one from triggering
                    break;
                }

            default: scaleCond.minValue = ConvertScaleCondition(ParseInt(ScaleMinValStr)); break;
        }

        // The maximum cell uses the same codes as the minimum: "X" and "A" both yield
        // MAX_EVENT_WRITTEN_STRENGTH, and anything else is parsed as a number.
        switch (ScaleMaxValStr)
        {
            case "X": scaleCond.maxValue = Config.MAX_EVENT_WRITTEN_STRENGTH; break; // any threat -> set to MAX_EVENT_WRITTEN_STRENGTH to prevent choices wherein the first choice prevents the second one from triggering
            case "A":
                {
                    scaleCond.maxValue = Config.MAX_EVENT_WRITTEN_STRENGTH; // MAX_EVENT_WRITTEN_STRENGTH prevents choices wherein the first choice prevents the second one from triggering
                    break;
                }

            default: scaleCond.maxValue = ConvertScaleCondition(ParseInt(ScaleMaxValStr)); break;
        }

        // anyThreat is true only when both bounds sit exactly at the global scale limits, e.g. a
        // minimum of "X" with a maximum that resolves to MAX_SCALE_VALUE.
        scaleCond.anyThreat = scaleCond.minValue == Config.MIN_SCALE_VALUE && scaleCond.maxValue == Config.MAX_SCALE_VALUE;

        return scaleCond;
    }

    private static int ConvertScaleCondition(int originalValue)
    {
        return originalValue;
    }

    // just an experiment to try more natural scale change numbers
    private static int ConvertScaleEffect(float originalValue)
    {
        // Rounds up toward positive infinity, so 1.2 becomes 2 and -1.5 becomes -1.
        return Mathf.CeilToInt(originalValue);
    }

    /// <summary>
    /// Resolves the event that a chain unlocks; null means no chain, covering the literal "Scale_",
    /// an empty cell, a "-" placeholder, and events whose chain type is Constraint.
    /// </summary>
    private static EventDefinition ExtractChainDefinition(EventDefinition def, string unlockStr)
    {
        if (unlockStr == "Scale_")
        {
            return null;
        }

        if (unlockStr == "" || unlockStr == "-")
        {
            return null;
        }

        if (def.chainType == EventChainType.Constraint)
        {
            // constraint events can't be unlocked
            return null;
        }

        // Any other text is treated as an event name; SafeGet yields null when no such event is
        // registered.
        return event_dict.SafeGet(unlockStr);
    }

    /// <summary>
    /// With no arguments, every choice row of every known event is read; with specificEvent given,
    /// only rows whose lowercased key equals specificChoiceKey are applied to that event, so the
    /// key must be passed in lowercase.
    /// </summary>
    public static void ReadEventChoices(EventDefinition specificEvent=null, string specificChoiceKey="")
    {
        // used to disable parts of event definition parsing
        bool isIndividualParsing = specificEvent != null;

        if (!isIndividualParsing)
        {
            // Dictionaries are rebuilt only on a full read; individual parsing relies on those
            // already loaded.
            SetupDicts();
        }

        Dictionary<GameObject, GameObject> choicesDict = new Dictionary<GameObject, GameObject>();

        string[,] csvGrid = CSVReader.ReadFile("DesignData/Events - Choices");

        // Row 0 holds column labels, so data starts at row 1; GetLength(0) is the row count of the
        // grid.
        for (int i = 1; i < csvGrid.GetLength(0); i++) // the first line is just labels
        {
            string eventLocKey = csvGrid[i, 0];

            if (string.IsNullOrEmpty(eventLocKey)) continue; // totally empty lines happen for some reason, skip
            if (isIndividualParsing && eventLocKey.ToLower() != specificChoiceKey) continue; // this choice is not the one parsed
            // On a full read, rows for events not in event_dict are skipped; individual parsing
            // bypasses this check because the event is passed in.
            if (!isIndividualParsing && !event_dict.ContainsKey(eventLocKey)) continue; // event doesn't exist, go to next

            // TEST_SINGLE narrows a full read to the single event named by TEST_SINGLE_EVENT.
            if (!isIndividualParsing && TEST_SINGLE && eventLocKey != TEST_SINGLE_EVENT.name) continue; // used for iterating the files quickly and edit just one event 

            EventDefinition eventDef = isIndividualParsing ? specificEvent : event_dict[eventLocKey];

            // The event's logic prefab is loaded and its GameObject becomes the parent of the
            // choice children built below.
            EventLogic eventLogicFactory = EventController.LoadEventLogicPrefab(eventDef);
            EventLogic eventLogic = eventLogicFactory.GetComponent<EventLogic>();
            GameObject eventLogicInstanceGo = eventLogic.gameObject;

            GameObject addToChoice = eventLogicInstanceGo;
            // choicesDict can redirect the parent object for a logic prefab; without an entry the
            // logic object itself receives the choices.
            if (choicesDict.ContainsKey(eventLogicInstanceGo))
                addToChoice = choicesDict[eventLogicInstanceGo];
            // Progress is the row index over the row count, e.g. row 50 of 200 shows 0.25.
            DisplayProgressBar("Reading Choice Event data", string.Format("Reading EventDefinition {0}({1}/{2})", eventDef.name, i, csvGrid.GetLength(0)), i / (float)csvGrid.GetLength(0));

            // Columns 3 to 12 describe the branch: a "Y" in column 3 marks a yes choice, column 5
            // must be "pos", "neg" or "neut", and column 12 must name an EventDuration member
            // (case ignored), or an exception ends the whole read.
            bool isYesChoice = csvGrid[i, 3] == "Y";
            EventOutcome outcome = StringToOutcome(csvGrid[i, 5]);
            string lockey = csvGrid[i, 4];
            string suffix = csvGrid[i, 6];
            float weight = ParseFloat(csvGrid[i, 7]);
            EventDuration duration = (EventDuration)Enum.Parse(typeof(EventDuration), csvGrid[i, 12], true);
            // Any non-empty text in column 8 marks the choice as a mystery; the value itself is
            // not used.
            bool isMystery = !string.IsNullOrEmpty(csvGrid[i, 8]);
            string locOutcome = csvGrid[i, 9];

            Cat.Debug.LogWarning("Reading Choice data for branch " + eventLocKey + "-" + suffix + "-" + outcome);

            GameObject choice = AddChoiceBranch(addToChoice, suffix, isYesChoice, weight, outcome, lockey, duration, isMystery, locOutcome);

            // The scale amount in column 10 is parsed only when column 11 names a scale; otherwise
            // it stays 0.
            string scaleStr1 = csvGrid[i, 11].ToLower(); // Scale_near etc
            int scale1 = 0;
            if (scaleStr1 != "") scale1 = ParseInt(csvGrid[i, 10]);

            // The row's scale and effect columns are copied into the shared static fields here, so
            // that they hold this row's values when CheckEventEffects runs for the choice below;
            // the second scale slot is reset for each row.
            scaleStr_1 = scaleStr1;
            scaleStr_2 = "";
            scalechange_value_1 = scale1;
            scalechange_value_2 = 0;
            eventEffectTarget = csvGrid[i, 13].ToLower();
            eventEffectType = csvGrid[i, 14].ToLower();
            eventEffectSubtype = csvGrid[i, 15].ToLower();
            eventEffectStrength = csvGrid[i, 16].ToLower();
            eventEffectParam1 = csvGrid[i, 17].ToLower();
            // If reading column 18 throws, a warning is logged and eventEffectParam2 keeps the
            // value it held before this row.
            try
            {
                eventEffectParam2 = csvGrid[i, 18].ToLower();
            } catch (Exception ex) {
                Cat.Debug.LogWarning("Exception: " + ex.Message);
            }
            eventEffectBonus = csvGrid[i, 19].ToLower();
            UnityEngine.Debug.Log("Reading choice branch " + choice.name + " for event " + eventLogic.name);
            // Effects are applied to the choice object just created or reused, using the static
            // fields set above.
            CheckEventEffects(eventDef, choice, true, false);
        }

        // Assets are saved once after all rows are processed, and the progress bar is then
        // cleared; an exception in any row skips both.
        SaveAssets();
        ClearProgressBar();
    }

    /// <summary>
    /// Finds or creates the choice child and overwrites all its choice settings from the row;
    /// calling it again with the same arguments updates the same child rather than adding a second
    /// one.
    /// </summary>
    private static GameObject AddChoiceBranch(GameObject eventLogicInstanceGo, string suffix, bool isYesChoice, float weight, EventOutcome outcome, string lockey, EventDuration duration, bool isMystery, string locOutcome)
    {
        string templateName = isYesChoice ? "yesGo" : "noGo";
        // The child name is "yesGo" or "noGo", plus "_" and the suffix when there is one, e.g. a
        // no choice with suffix "b" becomes "noGo_b".
        string addSuffix = suffix == "" ? "" : ("_" + suffix);
        GameObject template = null;

        // Iterating a Transform visits only direct children, so a matching object deeper in the
        // hierarchy is not reused.
        foreach (Transform child in eventLogicInstanceGo.transform)
        {
            if (child.name.Equals(templateName + addSuffix))
            {
                template = child.gameObject;
                break;
            }
        }

        // didn't find, spawn a new one
        if (template == null)
        {
            template = new GameObject(templateName + addSuffix);
            TransformUtils.AssignParent(template.transform, eventLogicInstanceGo.transform);
        }

        EventChoice eventChoice = template.GetOrAddComponent<EventChoice>();
        // pathIndex 0 marks the yes path and 1 the no path.
        eventChoice.pathIndex = isYesChoice ? 0 : 1;
        template.GetOrAddComponent<StartSequenceGeneralAnimation>(); // build an aux component for continuing event storyline

        eventChoice.weight = weight;
        eventChoice.outcome = outcome;
        eventChoice.lockey = lockey;
        eventChoice.Duration = duration;
        eventChoice.Mystery = isMystery;
        // The outcome key is always prefixed, so an empty column 9 still yields "choice_outcome_".
        eventChoice.OutcomeLocKey = "choice_outcome_" + locOutcome;

        return template;
    }

    /// <summary>
    /// Matching is exact and case-sensitive; any other text throws ArgumentException.
    /// </summary>
    private static EventOutcome StringToOutcome(string str)
    {
        switch (str)
        {
            case "pos": return EventOutcome.Positive;
            case "neg": return EventOutcome.Negative;
            case "neut": return EventOutcome.Neutral;
            default: throw new ArgumentException("Cannot parse EventOutcome " + str);
        }
    }

    /// <summary>
    /// Reads the shared eventEffectTiming field: an empty string means START, "allturns" and
    /// "nextturns" map to their timings, and any other value throws.
    /// </summary>
    private static EventEffectTiming CheckEventEffectTiming()
    {
        var timing = EventEffectTiming.START;
        switch (eventEffectTiming)
        {
            case "":
                timing = EventEffectTiming.START; break;
            case "allturns":
                timing = EventEffectTiming.ALL_TURNS; break;
            case "nextturns":
                timing = EventEffectTiming.NEXT_TURNS; break;
            default:
                throw new Exception("Could not find effect timing " + eventEffectTiming);
        }

        return timing;
    }

    /// <summary>
    /// Syncs the constraint components on the logic object with the static constraint fields, which
    /// must be set before the call. Components present beforehand that are neither forced nor
    /// wanted are reported at the end and may be destroyed.
    /// </summary>
    private static void CheckEventConstraints(EventDefinition def, GameObject eventLogicInstance)
    {
        // wantedConstraints is a shared list, so it is cleared first to drop entries from the
        // previous event.
        wantedConstraints.Clear();
        // The existing components are captured before any are added, so that only pre-existing
        // ones are candidates for removal at the end.
        var currentConstraints = eventLogicInstance.GetComponents<EventConstraint>();

        def.requiredMinPips = ParseInt(eventConstraintMinPips);

        // A preferred-pips value of 100 acts as a special code: it sets GetExactlyOneOther with
        // preferredPips 1, while any other number, e.g. 3, is stored as-is with the flag cleared.
        if (ParseInt(eventConstraintPreferredPips) == 100)
        {
            def.GetExactlyOneOther = true;
            def.preferredPips = 1;
        }
        else
        {
            def.GetExactlyOneOther = false;
            def.preferredPips = ParseInt(eventConstraintPreferredPips);
        }


        // main selector constraint
        if (eventConstraintType != string.Empty)
        {
            // Each case configures one constraint type from eventConstraintValue; an unrecognized
            // type throws.
            switch (eventConstraintType)
            {

                // DEPRECATED, USE CATEGORIES AND EXISTING CONSTRAINTS
                case "unblocked":
                    break;

                case "event on":
                    // "event on" requires an active event carrying the trait named "event_" plus
                    // the value.
                    var hasCurrentChainEvent = eventLogicInstance.transform.GetOrAddComponent<HasActiveTagEventConstraint>();
                    hasCurrentChainEvent.anyActiveEventTraits = new EventTrait[] { ParseEventTrait(eventConstraintValue) };
                    wantedConstraints.Add(hasCurrentChainEvent);
                    break;
                case "event past":
                    var hasPastChainEvent = eventLogicInstance.transform.GetOrAddComponent<HasPastEventOfTagEventConstraint>();
                    hasPastChainEvent.mustHaveIt = true;
                    hasPastChainEvent.eventTrait = ParseEventTrait(eventConstraintValue);

                    wantedConstraints.Add(hasPastChainEvent);
                    break;
                case "season":
                    var hasSeasonConst = eventLogicInstance.transform.GetOrAddComponent<HasSeasonEventConstraint>();
                    // The season name is uppercased before Enum.Parse, so "winter" matches a
                    // WINTER member; an unknown name throws.
                    hasSeasonConst.season = (Season)Enum.Parse(typeof(Season), eventConstraintValue.ToUpper());
                    wantedConstraints.Add(hasSeasonConst);
                    break;
                case "building":
                    var hasBuildingConstraint = eventLogicInstance.transform.GetOrAddComponent<HasBuildingEventConstraint>();
                    hasBuildingConstraint.buildingFilters = new BuildingSelectionFilters();
                    ParseBuildingFilters(hasBuildingConstraint.buildingFilters, eventConstraintValue);
                    wantedConstraints.Add(hasBuildingConstraint);

                    // SkipAgepedia is set whenever the building filters restrict to a tag.
                    hasBuildingConstraint.SkipAgepedia = !StringExtensions.IsNullOrEmpty(hasBuildingConstraint.buildingFilters.onlyTagged);
                    break;
                case "elder":
                    var hasElderConstraint = eventLogicInstance.transform.GetOrAddComponent<ElderEventConstraint>();
                    // The elder key is "elder_" plus the value; SafeGet leaves elderDef null if
                    // the key is missing.
                    hasElderConstraint.elderDef = elder_dict.SafeGet("elder_" + eventConstraintValue);

                    wantedConstraints.Add(hasElderConstraint);
                    break;
                case "corpses":
                    var hasCorpsesConstraint =  eventLogicInstance.transform.GetOrAddComponent<HasCorpsesEventConstraint>();
                    hasCorpsesConstraint.number = ParseInt(eventConstraintValue);
                    wantedConstraints.Add(hasCorpsesConstraint);
                    break;
                case "maxpips":
                    var hasPipsConstraint = eventLogicInstance.transform.GetOrAddComponent<HasPipsEventConstraint>();
                    hasPipsConstraint.maxNumber = ParseInt(eventConstraintValue);
                    wantedConstraints.Add(hasPipsConstraint);
                    break;
                case "pip":
                case "vip":
                    // "pip" and "vip" share one path that fills the constraint's existing
                    // pipFilters from the value.
                    var hasVipConstraint = eventLogicInstance.transform.GetOrAddComponent<HasPipsEventConstraint>();
                    ParseConstraintPipFilters(hasVipConstraint.pipFilters, eventConstraintValue);

                    wantedConstraints.Add(hasVipConstraint);
                    break;
                case "research on":
                    var hasResearchConstraint = eventLogicInstance.transform.GetOrAddComponent<HasResearchOnEventConstraint>();

                    wantedConstraints.Add(hasResearchConstraint);
                    break;
                case "resource":
                    // The value must have the form "name-number", e.g. "name-5" sets resValue 5. A
                    // value without "-" throws on arr[1], and an unknown name throws because the
                    // dictionary indexer is used instead of SafeGet.
                    string[] arr = eventConstraintValue.Split('-');
                    string resType = arr[0];
                    int resVal = ParseInt(arr[1]);
                    var resConst = eventLogicInstance.transform.GetOrAddComponent<HasResourcesEventConstraint>();
                    resConst.resType = resource_dict[resType];
                    resConst.resValue = resVal;
                    wantedConstraints.Add(resConst);
                    break;
                default:
                    throw new Exception("Unhandled case for cosntraint: " + eventConstraintType);
            }
        }

        // add any constraints from the chosen EventSelector
        EventSelector selector = eventLogicInstance.GetComponent<EventSelector>();

        // A building selector that requires a building storyline also needs a matching building
        // constraint, so its filters are assigned to that constraint, replacing any filters the
        // "building" case gave it.
        if (selector is BuildingEventSelector bSelector)
        {
            BuildingSelectionFilters selectFilters = bSelector.buildingSelectionFilters;

            if (selectFilters.onlyWithBSS)
            {
                var hasBss = eventLogicInstance.transform.GetOrAddComponent<HasBuildingEventConstraint>();
                hasBss.buildingFilters = selectFilters;

                // The Contains check keeps the list from holding the same component twice when the
                // main constraint already added it.
                if (!wantedConstraints.Contains(hasBss)) wantedConstraints.Add(hasBss);

                hasBss.SkipAgepedia = !StringExtensions.IsNullOrEmpty(hasBss.buildingFilters.onlyTagged);
            }
        }

        // A pip selector that requires a creature storyline gets its filters mirrored onto a pip
        // constraint in the same way.
        if (selector is PipoEventSelector pSelector)
        {
            PipSelectionFilters selectFilters = pSelector.pipSelectionFilters;

            if (selectFilters.withCSS)
            {
                var hasCss = eventLogicInstance.transform.GetOrAddComponent<HasPipsEventConstraint>();
                hasCss.pipFilters = selectFilters;

                if (!wantedConstraints.Contains(hasCss)) wantedConstraints.Add(hasCss);
            }
        }

        if (eventDataConstraints != string.Empty)
        {
            // Extra constraints are space-separated "key:value" tokens, e.g. "minturn:5
            // maxtier:2"; a token without ":" throws on subArr[1].
            string[] arrConstraints = eventDataConstraints.Split(' ');

            for (int i = 0; i < arrConstraints.Length; i++)
            {
                string[] subArr = arrConstraints[i].Split(':');
                string constraintType = subArr[0];
                string constraintValue = subArr[1];

                // Keys that share a component type, such as minsize and maxsize, request the same
                // type through GetOrAddComponent, so one component ends up with both bounds. Keys
                // not listed here add nothing.
                switch (constraintType)
                {
                    case "unlockedcreature":
                        var hasUnlockedCr = eventLogicInstance.transform.GetOrAddComponent<HasUnlockedDefinitionEventConstraint>();
                        hasUnlockedCr.Definition = creature_dict.SafeGet(constraintValue);
                        wantedConstraints.Add(hasUnlockedCr);
                        continue;
                    case "researched":
                        var hasResearched = eventLogicInstance.transform.GetOrAddComponent<HasResearchedBuilding>();
                        hasResearched.BuildingDef = building_dict.SafeGet(constraintValue);
                        wantedConstraints.Add(hasResearched);
                        continue;
                    case "hasres":
                        var hasRes = eventLogicInstance.transform.GetOrAddComponent<HasResourcesEventConstraint>();
                        // "hasres" requires at least one unit of the resource, looked up by its
                        // lowercased name.
                        hasRes.resValue = 1;
                        hasRes.resType = resource_dict.SafeGet(constraintValue.ToLower());
                        wantedConstraints.Add(hasRes);
                        continue;
                    case "minsize":
                        var hasMinsizeRes = eventLogicInstance.transform.GetOrAddComponent<VillageSizeEventConstraint>();
                        hasMinsizeRes.minSize = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMinsizeRes);
                        continue;
                    case "maxsize":
                        var hasMaxsize = eventLogicInstance.transform.GetOrAddComponent<VillageSizeEventConstraint>();
                        hasMaxsize.maxSize = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMaxsize);
                        continue;
                    case "minturn":
                        var hasMinTurn = eventLogicInstance.transform.GetOrAddComponent<TurnEventConstraint>();
                        hasMinTurn.minTurn = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMinTurn);
                        continue;
                    case "maxturn":
                        var hasMaxTurn = eventLogicInstance.transform.GetOrAddComponent<TurnEventConstraint>();
                        hasMaxTurn.maxTurn = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMaxTurn);
                        continue;
                    case "mintier":
                        var hasMinTier = eventLogicInstance.transform.GetOrAddComponent<ResearchTierEventConstraint>();
                        hasMinTier.minTier = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMinTier);
                        continue;
                    case "maxtier":
                        var hasMaxTier = eventLogicInstance.transform.GetOrAddComponent<ResearchTierEventConstraint>();
                        hasMaxTier.maxTier = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMaxTier);
                        continue;
                    case "minpips":
                        var hasMinpips = eventLogicInstance.transform.GetOrAddComponent<HasPipsEventConstraint>();
                        hasMinpips.minNumber = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMinpips);
                        continue;
                    case "maxpips":
                        var hasMaxpips = eventLogicInstance.GetOrAddComponent<HasPipsEventConstraint>();
                        hasMaxpips.maxNumber = ParseInt(constraintValue);
                        wantedConstraints.Add(hasMaxpips);
                        continue;
                    // The value has the form "css_name" or "bss_name"; the prefix is added back to
                    // form the dictionary key, and any other prefix leaves the definition null.
                    case "seen":
                        {
                            string[] arr = constraintValue.Split('_');
                            string type = arr[0].ToLower();
                            string name = arr[1].ToLower();
                            var hasSeen = eventLogicInstance.GetOrAddComponent<HasSeenGameDef>();
                            GameElementDefinition ged = null;
                            switch (type)
                            {
                                case "css":
                                    ged = creature_ss_dict.SafeGet("css_" + name); break;
                                case "bss":
                                    ged = building_ss_dict.SafeGet("bss_" + name); break;
                            }

                            hasSeen.GDef = ged;
                            wantedConstraints.Add(hasSeen);
                        }
                        continue;
                    case "unlocked":
                        {
                            string[] arr = constraintValue.Split('_');
                            string type = arr[0].ToLower();
                            string name = arr[1].ToLower();
                            var hasSeen = eventLogicInstance.GetOrAddComponent<HasUnlockedDefinitionEventConstraint>();
                            GameElementDefinition ged = null;
                            switch (type)
                            {
                                case "css":
                                    ged = creature_ss_dict.SafeGet("css_" + name); break;
                                case "bss":
                                    ged = building_ss_dict.SafeGet("bss_" + name); break;
                            }

                            hasSeen.Definition = ged;
                            wantedConstraints.Add(hasSeen);
                        }
                        continue;
                    // The value has the form "tag_status". The same pip filter is built twice,
                    // once for the constraint and once for the animation's otherPipsFilters, and
                    // the two calls differ only in their last flag.
                    case "other":
                        {
                            string[] arr = constraintValue.Split('_');
                            string tag = arr[0].ToLower();
                            string status = arr[1].ToLower();

                            var hasOther = eventLogicInstance.GetOrAddComponent<HasPipsEventConstraint>();
                            hasOther.pipFilters = new PipSelectionFilters();
                            ParsePipFilters(hasOther.pipFilters, tag, status, "", true);

                            var otherAnim = eventLogicInstance.GetOrAddComponent<StartSequenceGeneralAnimation>();
                            ParsePipFilters(otherAnim.otherPipsFilters, tag, status, "", false);

                            wantedConstraints.Add(hasOther);
                        }
                        continue;
                    case "elder":
                        var hasElderEvConstraint = eventLogicInstance.GetOrAddComponent<ElderEventConstraint>();
                        // Unlike the main "elder" case, this lookup uses the dictionary indexer,
                        // so an unknown elder throws.
                        hasElderEvConstraint.elderDef = elder_dict["elder_" + constraintValue];

                        wantedConstraints.Add(hasElderEvConstraint);
                        continue;
                    // Comeback constraints test the current state of the village. "snowball" needs
                    // at least 1 on the event's main class scale and only counts snowball threat.
                    // "pips" and "buildings" need 90% of the total to match the given alignment,
                    // and only "pips" sets canTargetEverybody.
                    case "comeback":
                        switch (constraintValue)
                        {
                            case "snowball":
                                var snowballConstraint = eventLogicInstance.GetOrAddComponent<HasThreatEventConstraint>();
                                snowballConstraint.ScaleDef = def.GetMainClass().scale;
                                snowballConstraint.MinValue = 1;
                                snowballConstraint.SnowballOnly = true;
                                wantedConstraints.Add(snowballConstraint);
                                continue;
                            case "pips":
                                var isVillageFineConstraintP = eventLogicInstance.GetOrAddComponent<HasPipsEventConstraint>();
                                isVillageFineConstraintP.pipFilters = new PipSelectionFilters();
                                isVillageFineConstraintP.pipFilters.withAnyCSS = Alignment.Blocking;
                                isVillageFineConstraintP.minNumberPercentOnTotal = 0.9f;
                                isVillageFineConstraintP.canTargetEverybody = true;
                                wantedConstraints.Add(isVillageFineConstraintP);
                                continue;
                            case "buildings":
                                var isVillageFineConstraintB = eventLogicInstance.GetOrAddComponent<HasPipsEventConstraint>();
                                isVillageFineConstraintB.pipFilters = new PipSelectionFilters();
                                isVillageFineConstraintB.pipFilters.withAnyCSS = Alignment.Bad;
                                isVillageFineConstraintB.minNumberPercentOnTotal = 0.9f;
                                wantedConstraints.Add(isVillageFineConstraintB);
                                continue;
                        }
                        // An unrecognized comeback value falls through and adds no constraint.
                        continue;
                }


            }
        }

        // Pre-existing constraints that this pass did not request are reported; they are destroyed
        // only when cleanupDestroyEventLogics is set, and those marked forcedConstraint are always
        // kept.
        foreach(EventConstraint ec in currentConstraints)
        {
            if (!ec.forcedConstraint && !wantedConstraints.Contains(ec)) // Always keep forcedConstraint
            {
                Cat.Debug.LogWarning("Event " + eventLogicInstance.name + " has wrong event constraint: " + ec.GetType().Name);
                if (cleanupDestroyEventLogics)
                    UnityEngine.Object.DestroyImmediate(ec);
            }
        }
    }

    /// <summary>
    /// Trait keys take the "event_" prefix; null is returned when the key is missing or the entry
    /// is not an EventTrait.
    /// </summary>
    private static EventTrait ParseEventTrait(string str)
    {
        return traits_dict.SafeGet("event_" + str) as EventTrait;
    }

    private static EventTag ParseEventTag(string str)
    {
        // Strips "tag_" and uppercases the rest to find the enum member, e.g. "tag_x" becomes "X";
        // an unknown name throws.
        return (EventTag) Enum.Parse(typeof(EventTag), str.Replace("tag_", "").ToUpper());
    }

    // create scripts and add references to EventDefinitions
    private static void CheckEventLogic(EventDefinition eventDef, GameObject eventLogicInstance)
    {
        // remove all event logic instances but the first one
        EventLogic[] currentEventLogics = eventLogicInstance.GetComponentsInChildren<EventLogic>();
        // Index 0 is kept and every later EventLogic, on this object or on its children, is
        // destroyed.
        for (int k = 1; k < currentEventLogics.Length; k++)
        {
            UnityEngine.Object.DestroyImmediate(currentEventLogics[k]);
        }
        EventLogic currentEventLogic = currentEventLogics.Length > 0 ? currentEventLogics[0] : null;

        // A "def" target becomes "building" when eventEffectParam1 is "building" and "pip"
        // otherwise; other targets are used as they are. An unlisted target changes nothing beyond
        // the cleanup above.
        switch (eventEffectTarget == "def" ? (eventEffectParam1 == "building" ? "building" : "pip") : eventEffectTarget)
        {
            case "creature":
                if (currentEventLogic != null && !(currentEventLogic is CreatureEventLogic))
                {
                    Cat.Debug.LogWarning("Event logic " + eventLogicInstance.name + " does not have Creature EL! Instead has " + currentEventLogic.GetType().Name);
                    UnityEngine.Object.DestroyImmediate(currentEventLogic);
                }
                // A mismatched logic is destroyed before GetOrAddComponent, so the object never
                // carries two logic kinds; the same pattern is repeated for each target below.
                currentEventLogic = eventLogicInstance.GetOrAddComponent<CreatureEventLogic>();
                break;
            case "pip":
            // Resource and pipchild effects are handled by the pip logic.
            case "resource":
            case "pipchild":
                if (currentEventLogic != null && !(currentEventLogic is PipoEventLogic))
                {
                    Cat.Debug.LogWarning("Event logic " + eventLogicInstance.name + " does not have Pipo EL! Instead has " + currentEventLogic.GetType().Name);
                    UnityEngine.Object.DestroyImmediate(currentEventLogic);
                }
                currentEventLogic = eventLogicInstance.GetOrAddComponent<PipoEventLogic>();
                break;
            case "resourcebuilding":
            case "building":
                if (currentEventLogic != null && !(currentEventLogic is BuildingEventLogic))
                {
                    Cat.Debug.LogWarning("Event logic " + eventLogicInstance.name + " does not have Building EL! Instead has " + currentEventLogic.GetType().Name);
                    UnityEngine.Object.DestroyImmediate(currentEventLogic);
                }
                currentEventLogic = eventLogicInstance.GetOrAddComponent<BuildingEventLogic>();
                break;

            case "terrain":
                if (currentEventLogic != null && !(currentEventLogic is TerrainEventLogic))
                {
                    Cat.Debug.LogWarning("Event logic " + eventLogicInstance.name + " does not have Terrain EL! Instead has " + currentEventLogic.GetType().Name);
                    UnityEngine.Object.DestroyImmediate(currentEventLogic);
                }
                currentEventLogic = eventLogicInstance.GetOrAddComponent<TerrainEventLogic>();
                break;
            // Scale effects use the pip logic when the subtype is "pip" and the void logic for
            // every other subtype.
            case "scale":
                if (eventEffectSubtype == "pip")
                {
                    if (currentEventLogic != null && !(currentEventLogic is PipoEventLogic))
                    {
                        Cat.Debug.LogWarning("Event logic " + eventLogicInstance.name + " does not have Pipo EL! Instead has " + currentEventLogic.GetType().Name);
                        UnityEngine.Object.DestroyImmediate(currentEventLogic);
                    }
                    currentEventLogic = eventLogicInstance.GetOrAddComponent<PipoEventLogic>();
                }
                else
                {
                    if (currentEventLogic != null && !(currentEventLogic is VoidEventLogic))
                    {
                        Cat.Debug.LogWarning("Event logic " + eventLogicInstance.name + " does not have Void EL! Instead has " + currentEventLogic.GetType().Name);
                        UnityEngine.Object.DestroyImmediate(currentEventLogic);
                    }
                    currentEventLogic = eventLogicInstance.GetOrAddComponent<VoidEventLogic>();
                }
                break;
        }
    }
    #endregion
}
