/*
 * Maps an absolute day number onto years, seasons and positions in the game timeline, and drives
 * season changes, season-event predictions and seasonal graphics. YearControllerData is a balance
 * asset loaded lazily from Resources by version. YearController reads its season sequence, unless
 * an elder trait supplies one, along with its difficulty entries. Each day SetDay derives the
 * season, may queue the next season's event as a prediction, and then SetSeason/ApplySeason update
 * the current season. TimelineCurve, YearCurves and YearFloats sample designer values by game
 * progress or by year through YearController's static helpers, so they need the singleton and its
 * sequence to be available.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Cat.Localization;

/// <summary>
/// All Controllers manage specific data to increase reusability between games
/// </summary>
[System.Serializable]
public class DifficultyDesignData
{
    /// <summary>
    /// Entries are matched on this choice, together with Mastery, by
    /// YearControllerData.CurrentDifficultyData.
    /// </summary>
    public DifficultyChoice DifficultyChoice;
    public int Mastery;
    /// <summary>
    /// Indexed by threat level; DangerForThreat clamps indices past the end to the last entry.
    /// </summary>
    public int[] ThreatToDanger;
    public float DifficultyMultiplier;
    /// <summary>
    /// Adds MASTERY_LEVEL_INCREASE percent per mastery level to the base multiplier: with a base of
    /// 1, Mastery 2 and an increase of 5, the result is 1 + 0.01*2*5 = 1.1.
    /// </summary>
    public float ActualDifficultyMultiplier
    {
        get
        {
            return DifficultyMultiplier + 0.01f * Mastery * MasteryLevelUI.MASTERY_LEVEL_INCREASE;
        }
    }

    public int DangerForThreat(int threat)
    {
        // Threats beyond the table reuse its last value: with four entries, threat 9 reads index
        // 3. The array must not be empty.
        if(threat>=ThreatToDanger.Length)
        {
            threat = ThreatToDanger.Length-1;
        }
        return ThreatToDanger[threat];
    }

    public float DangerMultiplier = 1;
    public float DangerExponent = 1;
}

[System.Serializable]
public class DifficultyDesignDataGroup
{
    public DifficultyDesignData[] DifficultyDesignData;
}

[System.Serializable]
public class TimelineCurve
{
    public AnimationCurve curve;
    /// <summary>
    /// Samples the curve at the fraction of the unclamped game length reached by the current day,
    /// or by forcedDay when it is zero or more; for example, day 30 with
    /// TargetEndGameDays_Unclamped 60 samples at 0.5.
    /// </summary>
    public float Evaluate(int forcedDay=-1)
    {
        int d = Game.CurrentDay;
        if(forcedDay>=0)
        {
            d = forcedDay;
        }
        float perc = YearController.PercentDayTotalGameFromAbsDay(d,true);
        return curve.Evaluate(perc);
    }
}

[System.Serializable]
public class YearCurves
{
    public AnimationCurve year1;
    public AnimationCurve year2;
    public AnimationCurve year3;
    /// <summary>
    /// Samples one curve per year at the fraction of the current year already elapsed; year index 0
    /// uses year1, index 1 uses year2 and every other index uses year3.
    /// </summary>
    public float Evaluate()
    {
        int d = Game.CurrentDay;
        float perc = YearController.PercentDayInYearFromAbsDay(d);
        int y = YearController.YearFromAbsDay(d);

        float ret = 0;

        switch(y)
        {
            case 0:{
                ret = year1.Evaluate(perc);
            }
            break;
            case 1:{
                ret = year2.Evaluate(perc);
            }
            break;
            default:{
                ret = year3.Evaluate(perc);
            }
            break;
        }

        return ret;
    }
}

[System.Serializable]
public class YearFloats
{
    public float chanceYear1;
    public float chanceYear2;
    public float chanceYear3;
    /// <summary>
    /// Picks one constant per year: index 0 gives chanceYear1, index 1 gives chanceYear2 and any
    /// other index gives chanceYear3.
    /// </summary>
    public float Evaluate()
    {
        int y = YearController.YearFromAbsDay(Game.CurrentDay);

        float ret = 0;

        switch(y)
        {
            case 0:{
                ret = chanceYear1;
            }
            break;
            case 1:{
                ret = chanceYear2;
            }
            break;
            default:{
                ret = chanceYear3;
            }
            break;
        }

        return ret;
    }
}

/// <summary>
/// Balance asset holding the season sequence, the difficulty table and the Overpip tuning values;
/// YearController.LoadYearData loads it per balance version.
/// </summary>
public class YearControllerData : ScriptableObject
{
    public SeasonPeriodList SeasonSequence;
    public DifficultyDesignDataGroup DifficultyData;

    /// <summary>
    /// Prefers an entry whose choice matches the current difficulty choice and whose Mastery equals
    /// the current mastery level. Failing that, it falls back to the first entry with that choice
    /// regardless of mastery. It returns null when the array is null or nothing matches.
    /// </summary>
    public DifficultyDesignData CurrentDifficultyData {get
        {
            if(DifficultyData.DifficultyDesignData == null)
            {
                return null;
            }

            DifficultyChoice choice = Game.I.difficultyHandler.GetCurrentDifficultyChoice();
            int mastery = Game.I.difficultyHandler.CurrentMasteryLevel();

            foreach(DifficultyDesignData item in DifficultyData.DifficultyDesignData)
            {
                if(item.DifficultyChoice == choice && item.Mastery == mastery)
                {
                    return item;
                }
            }

            foreach(DifficultyDesignData item in DifficultyData.DifficultyDesignData)
            {
                if(item.DifficultyChoice == choice)
                {
                    return item;
                }
            }

            return null;
        }}

    /// <summary>
    /// Returns the first entry for the choice and ignores Mastery; returns null when the group, its
    /// array or a matching entry is missing.
    /// </summary>
    public DifficultyDesignData GetDifficultyDataFor(DifficultyChoice choice)
    {
        if(DifficultyData!=null && DifficultyData.DifficultyDesignData!=null)
        {
            foreach(DifficultyDesignData item in DifficultyData.DifficultyDesignData)
            {
                if(item.DifficultyChoice == choice)
                {
                    return item;
                }
            }
        }
        return null;
    }

    [Header("Overpipulation")]
    public int OverpipThreshold = 50;
    public float OverpipDifficultyChange = 0;
    public float OverpipFactor = 0.0132f;
    public float OverpipExponent = 1.913f;

}

    /// <summary>
    /// Scene singleton that owns the current season and the static day conversions; the statics go
    /// through MonoSingleton&lt;YearController&gt;.I, so they need this instance in the scene.
    /// </summary>
    public class YearController : MonoSingleton<YearController>
        {
            [Serializable]
            public class SeasonData
            {
                /// <summary>
                /// Key used by CurrentSeasonData and ForceSeasonGraphics to find this entry;
                /// ForceSeasonGraphics expects an entry for every season it is given.
                /// </summary>
                public Season   season;
                public bool affectsWorldColor = false;
                /// <summary>
                /// Applied through dayColorHandler only when affectsWorldColor is set; otherwise
                /// the default world colours are restored.
                /// </summary>
                public WorldColorData worldColorData;

                public Color uiColor;
                public Color grassColor;
                public Color forestColor;
                public Color highlyFertileColor;
            }

            /// <summary>
            /// Filled lazily by LoadYearData on the first SeasonSequence or YearControllerData
            /// access.
            /// </summary>
            private YearControllerData yearControllerData = null;

            public bool     VERBOSE = false;
            /// <summary>
            /// NONE until a season is applied; IsSeason treats NONE as matching any season, and
            /// InColdSeason counts it as cold.
            /// </summary>
            private Season  currentSeason = Season.NONE;

            public static bool   CHANGE_GRASS_COLOR = true;

            [HeaderAttribute("References")]
            public SpritesList                          currentTreeSprites; // keep this reference to use in specific events
            public SpritesList                          currentGrassSprites;
            public TerrainDefinition    grassTerrainDefinition;
            public TerrainDefinition    forestTerrainDefinition;              // for automatic landscape season changes
            public TerrainDefinition    highlyFertileTerrainDefinition;       // used for sprite change and color buff

            public EventDefinition      initialSeasonEvent;                   // to retrieve default spring/summer/winter event from available
            public EventDefinition      newYearEvent;

            /// <summary>
            /// The asset is loaded first either way. If any SpecialYearDataElderTrait is active,
            /// the first one's Seasons replaces the asset's sequence, because the loop returns on
            /// its first element.
            /// </summary>
            public SeasonPeriodList SeasonSequence
            {
                get {
                    if(yearControllerData==null)
                    {
                        LoadYearData(VersionChecker.BalanceVersion);
                    }
                    
                    foreach(SpecialYearDataElderTrait element in Game.I.elderDefinitionHandler.GetTraitsFast<SpecialYearDataElderTrait>())
                    {
                        return element.Seasons;
                    }
                    return yearControllerData.SeasonSequence;
                }
            }
            public YearControllerData YearControllerData
            {
                get {
                    if (yearControllerData == null) LoadYearData(VersionChecker.BalanceVersion);
                    return yearControllerData;
                }
            }

            /// <summary>
            /// The last season queued as a prediction, so CheckCurrentSeason predicts each upcoming
            /// season once rather than on every day of the look-ahead window.
            /// </summary>
            public Season last_future_season = Season.NONE;

            /// <summary>
            /// Cache of fixed events carrying seasonTrait, built on the first FilterSeasonEvents
            /// call; Clear does not reset it.
            /// </summary>
            private List<EventDefinition>      allSeasonEvents;
            private EventController            eventController;

            public EventTrait                   seasonTrait;             // for season prediction

            public List<SeasonData>             seasonDatas;

            public Season CurrentSeason { get {return currentSeason;} }
            public bool InHotSeason { get {return IsHotSeason(currentSeason);} }
            public bool InColdSeason { get {return !InHotSeason;} }

            /// <summary>
            /// Spring, summer and apocalypse count as hot; any other value, NONE included, is cold.
            /// </summary>
            public bool IsHotSeason(Season season)
            {
                return season == Season.SPRING || season == Season.SUMMER || season == Season.APOCALYPSE;
            }

            public bool IsHotSeasonAt(int absDay)
            {
                Season season = SeasonFromAbsDay(absDay);
                return IsHotSeason(season);
            }

            /// <summary>
            /// The event controller must be stored here before any season event is filtered or
            /// forced; Clear then resets both tracked seasons and the world colour.
            /// </summary>
            public void Initialise(EventController eventController)
            {
                this.eventController = eventController;
                Clear();

                if( VERBOSE ) { UnityEngine.Debug.Log(string.Format("Current season: {0}", currentSeason)); }
            }

            public void Clear()
            {
                currentSeason       =  Season.NONE;
                last_future_season  =  Season.NONE;

                Game.I.dayColorHandler.RestoreDefaultWorldColorData();
            }

            /// <summary>
            /// With testing values on and a positive StartDay, the season for that day is applied,
            /// its base event is forced with prediction at StartDay, and the graphics are forced.
            /// Otherwise the configured initial season event is forced at day 0.
            /// </summary>
            public void InitialiseNewGameStart()
            {
                if(TConfig.I.allowTestingValues && TConfig.I.StartDay > 0)
                {
                    ApplySeason(SeasonFromAbsDay(TConfig.I.StartDay));
                    EventDefinition ed = GetBaseSeasonEvent(currentSeason);
                    eventController.ForceSeasonEventWithPrediction(ed, TConfig.I.StartDay);

                    ForceSeasonGraphics(currentSeason, true);
                }
                else
                {
                    eventController.ForceSeasonEventWithPrediction(initialSeasonEvent, 0);
                }
            }
            /// <summary>
            /// With skipPredictions set nothing else runs, so the current season is not updated
            /// either.
            /// </summary>
            public void SetDay(int absDay, bool skipPredictions = false)
            {
                int day         = DayInYearFromAbsDay(absDay);
                Season season   = SeasonFromAbsDay(absDay);

                if( !skipPredictions ) {  CheckCurrentSeason(absDay, day, season);  }
            }

            /// <summary>
            /// Does nothing during the apocalypse or in the tutorial scene.
            /// </summary>
            private void CheckCurrentSeason(int absDay, int day, Season season)
            {
                if( Game.I.eventController.ApocalypseIsOn )                        { return; }
                if( Config.IN_TUTORIAL_SCENE )                                     { return; }

                Cat.Debug.LogIf(VERBOSE, string.Format("Day is: {0} and season is {1}", day, season));
                Cat.Debug.LogIf(VERBOSE, string.Format("Look into the future at: {0}", absDay+GConfig.PredictionTurns));

                int absDayInSeasonSequence = absDay;

                // Example with PredictionTurns 3 and a season change at day 20: on day 17 the
                // look-ahead season differs from today's and from last_future_season, so one event
                // is chosen and forced as the next prediction. On days 18 and 19 it equals
                // last_future_season, so nothing is queued again.
                if( !GConfig.I.SeasonsPredictedFromTheStart ){
                    Season predictedSeason = SeasonFromAbsDay(absDayInSeasonSequence+GConfig.PredictionTurns);
                    Cat.Debug.LogIf(VERBOSE, string.Format("We have then {0}", predictedSeason));

                    if( predictedSeason != season && predictedSeason != last_future_season ){
                        last_future_season = predictedSeason;
                        Cat.Debug.LogIf(VERBOSE, "PREDICTING NEXT SEASON!");

                        EventDefinition ed = ChooseNextSeasonEvent(predictedSeason);
                        Game.I.eventController.ForceAsNextPrediction(ed, true);
                    }
                }

                SetSeason(season);
            }

            /// <summary>
            /// Picks an event for the season that will hold PredictionTurns plus daysFromNow days
            /// after the current day.
            /// </summary>
            public EventDefinition ChooseNextSeasonEvent(int daysFromNow)
            {
                Season predictedSeason = SeasonFromAbsDay(Game.CurrentDay+GConfig.PredictionTurns+daysFromNow);
                return ChooseNextSeasonEvent(predictedSeason);
            }

            /// <summary>
            /// Makes a weighted random pick among the filtered events, each weighted by its
            /// RarityMultiplier.
            /// </summary>
            public EventDefinition ChooseNextSeasonEvent(Season season)
            {
                List<EventDefinition> events    = FilterSeasonEvents(season);
                List<float> ratios              = events.ConvertAll(x => x.RarityMultiplier);
                return RandomUtilities.WeightedSelect(events.ToArray(), ratios.ToArray(), true);
            }

            /// <summary>
            /// Takes the first filtered event as the season's default. At least one event must pass
            /// the filters, or indexing throws ArgumentOutOfRangeException.
            /// </summary>
            private EventDefinition GetBaseSeasonEvent(Season season)
            {
                return FilterSeasonEvents(season)[0];
            }

            /// <summary>
            /// Keeps events of the given season, excluding the initial-season and new-year events;
            /// outside the apocalypse each event must also be inside its condition range for the
            /// current scales.
            /// </summary>
            private List<EventDefinition> FilterSeasonEvents(Season season)
            {                
                if(allSeasonEvents==null){
                    allSeasonEvents = eventController.GetAllFixedEventDefinitions().FindAll(x => x.HasTrait(seasonTrait));
                }

                List<EventDefinition> filteredSeasonEvents = 
                    allSeasonEvents.FindAll( eDef => eDef.season == season && eDef != initialSeasonEvent && eDef != newYearEvent );

                if(season!=Season.APOCALYPSE)
                {
                    filteredSeasonEvents = filteredSeasonEvents.FindAll( eDef => eDef.IsEventInsideConditionRange(ScalesHandler.I, eDef ) );
                }

                return filteredSeasonEvents;
            }

            public void SetSeason(Season newSeason)
            {
                if(newSeason != currentSeason){
                    ApplySeason(newSeason);
                }
            }

            /// <summary>
            /// Sets the season and rechecks which scales are enabled. Past the end game it also
            /// forces the base season event with doNotApply set, so ForceCurrentSeason does not
            /// call back into ApplySeason.
            /// </summary>
            private void ApplySeason(Season newSeason)
            {
                currentSeason = newSeason;

                Game.I.scalesHandler.CheckScaleEnabling();

                if( Game.I.yearController.SeasonSequence.IsPostEndGame(Game.CurrentDay) )
                {
                    Game.I.yearController.ForceCurrentSeason(false, true);
                }
            }

            /// <summary>
            /// During the apocalypse every day maps to APOCALYPSE, and days up to 0 map to SPRING.
            /// Other days are shifted by FirstSeasonDayOffset, and a negative result wraps into the
            /// first year: offset -3 on day 1 gives -2, which with 40 turns in year 0 reads day 38.
            /// </summary>
            public static Season SeasonFromAbsDay(int day){
                if(Game.I.eventController.ApocalypseIsOn) {  return Season.APOCALYPSE;  }

                if( day <= 0 ) {  return Season.SPRING;   }

                // For testing purposes, in DEBUG mode this could be negative
                int offsetDay = day+GConfig.I.FirstSeasonDayOffset;
                if(offsetDay<0) { offsetDay = MonoSingleton<YearController>.I.SeasonSequence.TotalTurnsInYearAt(0)+offsetDay; }

                return MonoSingleton<YearController>.I.SeasonSequence.SeasonAt(offsetDay);
            }

            /// <summary>
            /// Uses the same offset and wrap as SeasonFromAbsDay but without the apocalypse
            /// override, and returns the position of the found period in Periods, or -1 from
            /// IndexOf if it is absent.
            /// </summary>
            public static int SeasonPeriodIndexFromAbsDay(int day){
                if( day <= 0 ) {  return 0;   }
                // For testing purposes, in DEBUG mode this could be negative

                int offsetDay = day+GConfig.I.FirstSeasonDayOffset;
                if(offsetDay<0) { offsetDay = MonoSingleton<YearController>.I.SeasonSequence.TotalTurnsInYearAt(0)+offsetDay; }

                SeasonPeriod period = MonoSingleton<YearController>.I.SeasonSequence.PeriodAt(offsetDay);
                return MonoSingleton<YearController>.I.SeasonSequence.Periods.ToList().IndexOf(period);
            }
            
            /// <summary>
            /// These helpers pass the day to the sequence without FirstSeasonDayOffset, unlike the
            /// two season lookups above. Year indices are 0-based, and the Visual variants add 1
            /// for display.
            /// </summary>
            public static int YearFromAbsDay(int day)               { return MonoSingleton<YearController>.I.SeasonSequence.YearAt(day); }
            public static int VisualYearFromAbsDay(int day)         { return YearFromAbsDay(day)+1; }

            /// <summary>
            /// Gives a 1-based turn counted from the game-start offset: with DayOffsetForGameStart
            /// 2, day 2 shows as turn 1.
            /// </summary>
            public static int VisualTurn(int day)                   { return day+1-GConfig.I.DayOffsetForGameStart; }

            public static int TotalTurns                            { get {return GConfig.I.TargetEndGameDays;} }
            /// <summary>
            /// Adds and removes 1, so it equals TotalTurns.
            /// </summary>
            public static int VisualTotalTurns()                    { return TotalTurns+1-1; }

            public static int DayInYearFromAbsDay(int day)          { return MonoSingleton<YearController>.I.SeasonSequence.DayInYearAt(day); }
            public static int VisualDayInYearFromAbsDay(int day)    { return DayInYearFromAbsDay(day)+1; }

            public static int DayInSeasonFromAbsDay(int day)        { return MonoSingleton<YearController>.I.SeasonSequence.DayInSeasonAt(day); }
            public static int DaysToNextSeasonFromAbsDay(int day)   { return MonoSingleton<YearController>.I.SeasonSequence.DaysToNextSeasonAt(day); }
            public static int VisualDayInSeasonFromAbsDay(int day)  { return DayInSeasonFromAbsDay(day)+1; }

            /// <summary>
            /// Divides the day in season by the current period's ActualTurns: day 5 of a 10-turn
            /// period gives 0.5.
            /// </summary>
            public static float PercentDayInSeason(int day){
                return DayInSeasonFromAbsDay(day)*1.0f/MonoSingleton<YearController>.I.SeasonSequence.PeriodAt(day).ActualTurns;
            }

            /// <summary>
            /// Gives the same kind of ratio over the whole year that contains the day.
            /// </summary>
            public static float PercentDayInYearFromAbsDay(int day){
                return DayInYearFromAbsDay(day)*1.0f/(MonoSingleton<YearController>.I.SeasonSequence.TotalTurnsInYearAt(day));
            }

            /// <summary>
            /// Divides the raw day by TargetEndGameDays_Unclamped when unclamped, otherwise by
            /// TargetEndGameDays_BeforeApocalypse; nothing here limits the result to 0..1.
            /// </summary>
            public static float PercentDayTotalGameFromAbsDay(int day, bool unclamped=false)
            {
                if(unclamped)
                {
                    return day*1.0f/GConfig.I.TargetEndGameDays_Unclamped;
                }
                else
                {
                    return day*1.0f/GConfig.I.TargetEndGameDays_BeforeApocalypse;
                }
            }

            /// <summary>
            /// deltaDay shifts the query, so 1 asks for tomorrow's year index.
            /// </summary>
            public int GetCurrentYear(int deltaDay=0)
            {
                return YearFromAbsDay(Game.CurrentDay+deltaDay);
            }

            //  DEBUG ///////////////////////////////////////////////////////////////////////////////////////////
            public static string DateFromAbsDay(int day)            { return string.Format("({0},{1})", VisualYearFromAbsDay(day), VisualDayInYearFromAbsDay(day)); }

            /// <summary>
            /// Debug helper that logs the year and season of days 0, 2, 5 and 7 under the current
            /// season offset.
            /// </summary>
            private void TestDays()
            {
                UnityEngine.Debug.Log(string.Format("SEASON OFFSET: {0}", GConfig.I.FirstSeasonDayOffset));

                string testOutput   = "";
                int absDay          = 0;
                testOutput          += string.Format("\nABSDAY {0}", absDay);
                testOutput          += string.Format("\nYEAR {0}", YearFromAbsDay(absDay));
                testOutput          += string.Format("\nSEASON {0}", SeasonFromAbsDay(absDay));

                absDay              = 2;
                testOutput          += "\n";
                testOutput          += string.Format("\nABSDAY {0}", absDay);
                testOutput          += string.Format("\nYEAR {0}", YearFromAbsDay(absDay));
                testOutput          += string.Format("\nSEASON {0}", SeasonFromAbsDay(absDay));

                absDay              = 5;
                testOutput          += "\n";
                testOutput          += string.Format("\nABSDAY {0}", absDay);
                testOutput          += string.Format("\nYEAR {0}", YearFromAbsDay(absDay));
                testOutput          += string.Format("\nSEASON {0}", SeasonFromAbsDay(absDay));

                absDay              = 7;
                testOutput          += "\n";
                testOutput          += string.Format("\nABSDAY {0}", absDay);
                testOutput          += string.Format("\nYEAR {0}", YearFromAbsDay(absDay));
                testOutput          += string.Format("\nSEASON {0}", SeasonFromAbsDay(absDay));

                UnityEngine.Debug.Log(testOutput);
            }
            //  DEBUG ///////////////////////////////////////////////////////////////////////////////////////////

            public void ForceCurrentSeason(bool effectToo = false, bool doNotApply = false)
            {
                // With doNotApply set, the season is not recomputed from the current day, and
                // currentSeason is used as it stands.
                if(!doNotApply){
                    ApplySeason(SeasonFromAbsDay(Game.CurrentDay)); 
                }

                // A temporary logic object is created for the base season event only to prepare it
                // and read its effect; it is destroyed at the end.
                EventDefinition         ed  = GetBaseSeasonEvent(currentSeason);
                EventLogic              el  = Game.I.eventController.InstantiateEventLogicForDefinition( ed );
                el.PrepareExecution();

                if(effectToo)
                {
                    RaiseScaleVoidEventEffect sve = el.GetComponent<RaiseScaleVoidEventEffect>();
                    // Only summer and winter base events add their RaiseScaleVoidEventEffect value
                    // to its scale as temporary flow; other seasons apply no effect.
                    if(el.eventDefinition.season == Season.SUMMER || el.eventDefinition.season == Season.WINTER)
                    {
                        Game.I.scalesHandler.Increase(sve.ScaleDef,sve.EffectValue,FlowType.Temp);
                    }
                }

                ForceSeasonGraphics(currentSeason, true);

                el.FinalDestroy();
            }

            /// <summary>
            /// Returns the first SeasonData whose season matches currentSeason, or null if there is
            /// none.
            /// </summary>
            public SeasonData CurrentSeasonData
            {
                get
                {
                    Season season = currentSeason;

                    foreach(SeasonData data in seasonDatas)
                    {
                        if(data.season==season)
                        {
                            return data;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Skipped when the season is already current, unless alwaysPass is set. SetSeason runs
            /// first, so currentSeason already matches before sprites and terrains refresh.
            /// </summary>
            public void ForceSeasonGraphics(Season season, bool alwaysPass=false)
            {
                if(currentSeason==season && !alwaysPass)
                {
                    return;
                }
                SetSeason(season);

                Cat.Debug.LogIf(true,string.Format("Forced season graphics: {0}",season));

                // First throws InvalidOperationException if seasonDatas has no entry for the
                // season.
                SeasonData sd = seasonDatas.First(x => x.season == season);

                currentTreeSprites      = LoadSeasonSprites(season, "Tree");
                currentGrassSprites     = LoadSeasonSprites(season, "Grass");

                // CHANGE TREE SPRITES
                ChangeForest[] allagedTrees = FindObjectsOfType<ChangeForest>();
                // Every ChangeForest in the scene takes the new tree sprite set and retriggers.
                foreach( ChangeForest tree in allagedTrees )
                {
                    tree.chosenSprites  = currentTreeSprites;
                    tree.Trigger();
                }

                // CHANGE TERRAIN sprites
                List<MapTerrain> innerTerrains = Game.I.mapController.GetAllInnerTerrains();

                // Only terrains with the grass, forest or highly fertile definitions refresh for
                // the season.
                foreach(MapTerrain terrain in innerTerrains)
                {
                    if(terrain.HasDefinition(grassTerrainDefinition)
                    || terrain.HasDefinition(forestTerrainDefinition)
                    || terrain.HasDefinition(highlyFertileTerrainDefinition)
                    )
                    {
                        terrain.RefreshSeason();
                    }
                }

                // CHANGE COLORED GRASS MESHES
                SeasonProp[] seasonProps = FindObjectsOfType<SeasonProp>();
                foreach(SeasonProp seasonProp in seasonProps)
                {
                    seasonProp.SetAnimationFor(season);
                }

                if(sd.affectsWorldColor)
                {
                    Game.I.dayColorHandler.SetDayWorldColorData(sd.worldColorData);
                }
                else
                {
                    Game.I.dayColorHandler.RestoreDefaultWorldColorData();
                }
            }

            /// <summary>
            /// Returns true for any season while none has been applied yet.
            /// </summary>
            public bool IsSeason(Season season)
            {
                if(currentSeason==Season.NONE)
                {
                    return true;
                }
                return currentSeason==season;
            }

            public void TriggerSeasonalEffects()
            {
                List<Building> allBuildings = Game.I.buildingsHandler.AllBuildings();
                for(int i=0; i<allBuildings.Count; i++)
                {
                    allBuildings[i].CheckCapRefilling(false);
                }
            }

            /// <summary>
            /// Builds one entry per sprite found. For stages 1 to 3 it loads names such as "Tree
            /// WINTER 2 A0", then "A1" and onward, from Sprites/Season until one is missing. It
            /// adds a " btm" sprite beside each main sprite when that sprite exists. With the Santa
            /// elder every stage uses stage 3, so that set is loaded three times.
            /// </summary>
            public SpritesList LoadSeasonSprites(Season season,string key)
            {
                SpritesList retVal = new SpritesList();
                for(int maxStage = 3, i=0; i<maxStage; i++ )
                {
                    int index = 0;
                    while(true)
                    {
                        string resourceString = string.Format("{0} {1} {2} A{3}",key,season,i+1,index);
                        
                        if(Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa))
                        {
                            resourceString = string.Format("{0} {1} {2} A{3}",key,season,3,index);
                        }

                        Sprite test = Resources.Load<Sprite>("Sprites/Season/"+resourceString);
                        bool exists = !ObjectUtils.IsNull(test);
                        if(!exists)
                        {
                            break;
                        }
                        else
                        {
                            List<Sprite> adding = new List<Sprite>();
                            adding.Add(test);
                            Sprite btm = Resources.Load<Sprite>("Sprites/Season/"+resourceString + " btm");
                            if(btm != null)
                            {
                                adding.Add(btm);
                            }
                            retVal.Add(adding);
                        }
                        index++;
                    }
                }

                return retVal;
            }

            public void SetBurningForest(bool choice, bool instant = false)
            {
                // STOP TREE ANIMATION
                ChangeForest[] allagedTrees = FindObjectsOfType<ChangeForest>();
                // Forwards the burning state and the instant flag to every ChangeForest in the
                // scene.
                foreach( ChangeForest tree in allagedTrees )
                {
                    tree.SetBurning(choice,instant);
                }
            }

            public static string SeasonName( int absDay )
            {
                return SeasonName(SeasonFromAbsDay(absDay));
            }

            /// <summary>
            /// The localization key is season_ plus the lowercase enum name, for example
            /// season_winter.
            /// </summary>
            public static string SeasonName( Season season )
            {
                return LocalizationEngine.GetText("season_" + season.ToString().ToLower());
            }

            public string CurrentSeasonName
            {
                get {
                    return SeasonName(currentSeason);
                }
            }

            /// <summary>
            /// The last period of the sequence is taken as the apocalypse.
            /// </summary>
            public int ApocalypseDuration
            {
                get {
                    return SeasonSequence.Periods.Last().ActualTurns;
                }
            }

            /// <summary>
            /// Total turns minus the last period: 100 turns with a 10-turn last period start the
            /// apocalypse on day 90.
            /// </summary>
            public int DayApocalypseStarts
            {
                get {
                    return SeasonSequence.TotalTurns() - ApocalypseDuration;
                }
            }

            /// <summary>
            /// The first period's Turns plus half of the second period's, rounded down: 10 and 15
            /// give 10 + 7 = 17.
            /// </summary>
            public int FirstBossDay{get{
                return SeasonSequence.Periods[0].Turns + SeasonSequence.Periods[1].Turns/2;
                }
            }

            /// <summary>
            /// The apocalypse start day is always a boss day. Otherwise there is none in the
            /// sped-up opening days and none in periods marked SkipBoss, and a day is a boss day
            /// when its day in season equals DaysBetweenFirstDestinyEvents.
            /// </summary>
            public bool IsBossDay(int day)
            {
                if(DayApocalypseStarts == day)
                {
                    return true;
                }

                if(EventController.START_GAME_SPEEDUP && day < MonoSingleton<GameSpeedHandler>.II.Adjust(30))
                {
                    return false;
                }

                if(SeasonSequence.PeriodAt(day).SkipBoss)
                {
                    return false;
                }

                return SeasonSequence.DayInSeasonAt(day) == GConfig.I.DaysBetweenFirstDestinyEvents;
            }

            /// <summary>
            /// Loads BalanceData/{v}/YearData_{v} from Resources, so version X reads
            /// BalanceData/X/YearData_X; a missing asset leaves the field null.
            /// </summary>
            public void LoadYearData(string versionStr)
            {
                yearControllerData = Resources.Load<YearControllerData>("BalanceData/"+versionStr+"/YearData_"+versionStr);
            }
    }
