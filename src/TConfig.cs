/*
 * Holds the game's testing and debug settings as one scene component and applies them to a running
 * game through `Game.I` and its handlers. Raw serialized flags are read through getters that
 * combine them with the master switches `allowDebugSkipsAndKeys` or `allowTestingValues`, so
 * clearing those switches turns most of them off at once. At game start,
 * `StartGameTestGameActions` seeds difficulty, resources, scales, pips and creatures in a fixed
 * order. The building and per-turn hooks are called separately. Context-menu entries run single
 * events, event sequences or a batch over every event definition as coroutines, pausing the game
 * and reloading a save between runs, and `fineEvents` remembers which events passed.
 */
using Cat.Localization;
using DG;
using DG.Util;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class TConfig : MonoBehaviour
{
    /// <summary>
    /// Cached instance behind `I`; the getter looks the component up in the scene only while this
    /// reference reports `isNull`, then returns the cached value on later calls.
    /// </summary>
    private static Ref<TConfig> _Instance;
    public static TConfig I { get { if (_Instance.isNull) _Instance.Set(GameObject.FindObjectOfType<TConfig>()); return _Instance.reference; } }

    public bool isMainConfig = false;
   
    public CheatConfig CheatConfig = null;
    [Header("AI")]
    public bool AIEnabled = false;
    [Header("Test Scenario")]
    public TConfig testConfigScenario = null;

    [Header("General")]
    public bool allowTestingValues = false;
    public bool allowDebugSkipsAndKeys = false;
    public bool allowUnlockCheats = true;
    public bool cheatInstant = true;
    public bool cheatCosts = true;
    public bool cheatBuildRequirements = true;
    public bool cheatTraitsFulfilled = true;
    public bool cheatCureHunger = true;

    [Header("Debug Mode")]
    public bool fastWorkMode = false;
    public bool blockingLoad = false;
    public bool autoDeleteAllSavesAtStart = false;
    public bool LoadGameWithNoIntro = false;
    public bool ignorePassTurnSuggestions = false;
    public bool EnableZoomInEditor = false;

    [Header("Test And Keys")]
    public bool debugKeysEnabled = false;
    public bool skipScaleBattleUI = false;
    public bool skipProphecyUI = false;
    public bool skipUnlockMessages = false;
    public bool skipIntro = false;
    public bool ultraFastPassTurn = false;
    public bool skipCutscenes = false;
    public bool unlockEverything = false;
    public bool allBuildingsUnlocked = false;
    public bool forceTutorial = false;
    public bool forceShowBalances = false;
    public DifficultyChoice forcedDifficulty = DifficultyChoice.NORMAL;
    public GameSpeedChoice forcedSpeed = GameSpeedChoice.NORMAL;
    public Season forcedSeason = Season.NONE;

    [Header("Localization")]
    public bool cheatForLocalization = false;

    [Header("Cheats")]
    public bool cheatModeOn = false;
    public bool cheatSpawnPips = false;
    [Header("Randomization")]
    public bool rndEverything = false;
    public bool rndStartDay = false;
    public bool rndStartPips = false;
    public bool rndStartScales = false;
    public bool rndStartBuildings = false;

    public bool cannotLose = true;

    [Header("Gameplay")]
    public int forcedStartDay = 0;
    public int forcedJumpDay = 0;
    public bool JumpToThisDayNextTurn = false;
    public bool JumpToNextEventNextTurn = false;
    public bool JumpToNextSeasonNextTurn = false;
    public bool JumpToNextBossNextTurn = false;
    public bool JumpToNextBossOrMidBossNextTurn = false;
    public bool JumpToNextSeasonOrBossNextTurn = false;
    public bool JumpToNextNonRiskNextTurn = false;
    public bool ForceTrust = false;

    /// <summary>
    /// Random start day kept between reads of `StartDay`, so repeated reads agree; 0 means no day
    /// has been rolled yet, and `StartGameTestGameActions` resets it to 0 to force a fresh roll.
    /// </summary>
    int _rndDay = 0;

    public GameExpansion[] BonusExpansions;
    public bool useFixedRandomSeed = false;
    public int fixedRandomSeed = 0;

    [Header("Events")]
    public bool eventsEachDay = false;
    public bool eventsUniformlyRandom = false;
    public EventDefinition[] forcedDirectEvents = default;
    public EventDefinition[] forcedPredictionEvents = default;
    public EventClass forcedEventClass = default;
    public bool forcedEventOnlyOnce = true;
    public bool ignoreScaleConstraints = false;
    public bool ignoreEventConstraints = false;
    public bool forcedBossChoice = false;
    public int ForcedEventStrength = 1;
    [Header("Pips")]
    public ElderDefinition overridenElder = null;
    public bool killPipsUntilMax = false;
    public int bonusPips = 0;
    public CreatureSpecialStateDefinition forcedCSS = default;
    public float percentForcedCSS = 1;
    public MorphDefinition forcedMorph = default;
    public RaceDefinition forcedRace = default;
    public List<VipDefinition> bonusVIPs = default;
    public List<RaceDefinition> bonusRaces = default;
    public List<JobDefinition> bonusJobs = default;

    [Header("Creatures")]
    public CreatureDefinition[] bonusCreatures = default;

    [Header("Resources")]
    public Resource[] bonusResources = default;

    [Header("Scales")]
    public ScaleTargetValueCollection forcedScalesScenario;
    public bool forceScalesAtThreatTarget = false;

    /// <summary>
    /// Pairs a scale with the flow value it receives at start when neither random nor threat-target
    /// scales are chosen in `InitCheatScales`.
    /// </summary>
    [System.Serializable]
	public class ScalePair
	{
        public ScaleDefinition scale = default;
        public int value = default;
    }
	
	public ScalePair[] startingScales = default;

    [Header("Buildings")]
    public List<BuildingDefinition> additionalKnownBuildings = default;
    public List<BuildingDefinition> additionalInstantBuildings = default;
    /// <summary>
    /// Also gates `EnableKnowledgeOfInitialBuildings`, so turning this off stops both the instant
    /// builds and the extra known buildings.
    /// </summary>
    public bool spawnInstantBuildings = true;
    public int fillWithNBuildings = 12;
    public BuildingSpecialStateDefinition forcedBSS = default;
    public bool testBuildingVisuals = false;

    public bool testAddEventConstraints = true;
    [Header("Event Testing")]
    public EventDefinition testEvent = default;
    public bool useTestEventNextTurn = false;
    public bool forceAlwaysTestEvent = false;
    public EventChoiceFilters EventChoiceFilters = null;
    public EventDefinition[] testEventSequence = default;
    /// <summary>
    /// Position in `testEventSequence` for the next sequence run; it advances once per completed
    /// run and wraps to 0 after the last entry.
    /// </summary>
    int testEventSeqIndex = 0;

    [Header("Test All Events")]
    public bool testAllEvents = false;
    public int groupToTest = 0;
    public int nToTest = 100;
    public int nToTestBeforeLoad = 1;
    public bool testAllWithAnimation = false;
    public bool testCanChooseOnly = false;
    public bool IsTestingEvents = false;
    /// <summary>
    /// Events that passed `TestAllEventsCO`; they are skipped on later batch runs until
    /// `ClearFineEvents` empties the set.
    /// </summary>
    HashSet<EventDefinition> fineEvents = new HashSet<EventDefinition>();

    /// <summary>
    /// Only the config marked `isMainConfig` acts; with a scenario assigned, it instantiates a copy
    /// of the scenario, initialises that copy instead of itself, and then destroys its own
    /// GameObject, so the copy is the one left in the scene.
    /// </summary>
    void Awake()
    {
        if(isMainConfig)
        {
            if (testConfigScenario != null)
            {
                var testConfig = Instantiate(testConfigScenario);
                testConfig.Initialise();
                Destroy(this.gameObject);
            }
            else
            {
                Initialise();
            }
        }
    }

    /// <summary>
    /// Creates the `CheatConfig` that `CheckCheat` delegates to; before this runs, `CheatConfig`
    /// holds only its serialized or null value.
    /// </summary>
    void Initialise()
    {
        CheatConfig = new CheatConfig();
        CheatConfig.Initialise();
    }

    /// <summary>
    /// Clearing these two master switches turns off every getter below that is gated on them.
    /// Values coming from `OConfig`, from the AI check in `CheatCureHunger`, and from
    /// `CheatForLocalization` are not affected.
    /// </summary>
    public void ResetForBuild()
    {
        allowTestingValues = false;
        allowDebugSkipsAndKeys = false;
    }

    public bool forceEldersLowCost { get { return false; } }

    /// <summary>
    /// Debug keys need both switches on, plus an existing bug-report manager whose tool panel is
    /// closed; if no manager exists, this is false.
    /// </summary>
    public bool DebugKeysEnabled { get { return allowDebugSkipsAndKeys && debugKeysEnabled && (Singleton<BugReportUIManager>.Instance != null && !Singleton<BugReportUIManager>.Instance.ToolPanel.IsOpen); } }
    public bool SkipScaleBattleUI { get {return allowDebugSkipsAndKeys && skipScaleBattleUI; } }
    public bool SkipProphecyUI { get {return allowDebugSkipsAndKeys && skipProphecyUI; } }
    public bool SkipUnlockMessages { get {return allowDebugSkipsAndKeys && skipUnlockMessages; } }
    public bool SkipIntro { get { return allowDebugSkipsAndKeys && skipIntro; } }
    public bool UltraFastPassTurn { get { return allowDebugSkipsAndKeys && ultraFastPassTurn; } }
    /// <summary>
    /// The suffixed `SuperFastPassTurn_*` getters all return this same value, so each can be split
    /// off later without touching callers.
    /// </summary>
    public bool SuperFastPassTurn { get { return OConfig.Instance.superPassTurn || UltraFastPassTurn; } }
    public bool SuperFastPassTurn_Zoom { get { return SuperFastPassTurn; } }
    public bool SuperFastPassTurn_PrepareAnims { get { return SuperFastPassTurn; } }
    public bool SuperFastPassTurn_Resources { get { return SuperFastPassTurn; } }
    public bool SuperFastPassTurn_MergeAnims { get { return SuperFastPassTurn; } }
    public bool SuperFastPassTurn_NoZoomOnEventTarget { get { return SuperFastPassTurn; } }
    public bool SuperFastPassTurn_RemoveWaits { get { return SuperFastPassTurn; } }
    public bool SuperFastPassTurn_RunSpeed { get { return SuperFastPassTurn; } }
    /// <summary>
    /// True whenever `SuperFastPassTurn` is true, so the super-fast mode always includes the
    /// fast-mode behaviours below.
    /// </summary>
    public bool FastPassTurn { get { return OConfig.Instance.fasterPassTurn || UltraFastPassTurn || SuperFastPassTurn; } }
    public bool FastPassTurn_Animations { get { return FastPassTurn; } }
    public bool FastPassTurn_RunSpeed { get { return FastPassTurn; } }
    public bool FastPassTurn_PassTurnSpeed { get { return FastPassTurn; } }
    public bool FastPassTurn_Resources { get { return FastPassTurn; } }
    public bool InstantPopups { get { return OConfig.Instance.InstantPopups; } }
    public bool SkipDialogues { get { return UltraFastPassTurn || OConfig.Instance.SkipDialogues; } }
    public bool DisablePipCourses { get { return UltraFastPassTurn || OConfig.Instance.DisablePipCourses; } }
    /// <summary>
    /// The options-side setting skips cutscenes even when debug skips are disabled.
    /// </summary>
    public bool SkipCutscenes { get { return OConfig.Instance.SkipAllCutscenes || (allowDebugSkipsAndKeys && skipCutscenes); } }
    /// <summary>
    /// `CheatForLocalization` also unlocks everything, but only while `allowDebugSkipsAndKeys` is
    /// on.
    /// </summary>
    public bool UnlockEverything { get { return allowDebugSkipsAndKeys && (unlockEverything || CheatForLocalization); } }
    public bool AllBuildingsUnlocked { get { return allowDebugSkipsAndKeys && allBuildingsUnlocked; } }
    public bool ForceTutorial { get { return allowDebugSkipsAndKeys && forceTutorial; } }
    public bool ForceShowBalances { get { return allowDebugSkipsAndKeys && forceShowBalances; } }
    public bool CheatForLocalization { get { return cheatForLocalization; } }
    public bool CheatModeOn { get { return allowDebugSkipsAndKeys && cheatModeOn; } }
    /// <summary>
    /// Each cheat getter needs both `allowDebugSkipsAndKeys` and `cheatModeOn`, plus its own
    /// sub-flag. `cheatInstant` drives construction, research, growth and actions together, and
    /// `cheatCosts` drives both free buildings and added resources.
    /// </summary>
    public bool CheatNoBuildingCosts { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatCosts; } }
    public bool CheatInstantConstruction { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatInstant; } }
    public bool CheatBuildAnywhere { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatBuildRequirements; } }
    public bool CheatTraitsFulfilled { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatTraitsFulfilled; } }
    public bool CheatInstantResearch { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatInstant; } }
    public bool CheatInstantGrowth { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatInstant; } }
    public bool CheatInstantActions { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatInstant; } }
    public bool CheatAddResources { get { return allowDebugSkipsAndKeys && cheatModeOn && cheatCosts; } }
    /// <summary>
    /// Besides the cheat path, hunger is also cured when the AI is enabled and its controller
    /// reports that no food is required, independent of any debug switch.
    /// </summary>
    public bool CheatCureHunger { get { return (allowDebugSkipsAndKeys && cheatModeOn && cheatCureHunger) || (AIEnabled && AIController.I.NoFoodRequired); } }
    public bool CheatSpawnPips { get { return allowDebugSkipsAndKeys && cheatSpawnPips; } }

    /// <summary>
    /// Result is the chosen day plus `GConfig.I.DayOffsetForGameStart - 1`. For example, with
    /// testing values off and an offset of 1, this returns 0; with `forcedStartDay` 5 and the same
    /// offset, it returns 5.
    /// </summary>
    public int StartDay 
    { 
        get
        {
            int startDay = 0;
            if(allowTestingValues)
            {
                // A random day is rolled once and also written back into `forcedStartDay`, so the
                // inspector shows which day was used.
                if (rndStartDay || rndEverything)
                {
                    if(_rndDay == 0) _rndDay = CRandom.I.IntControlled(startDay, 400);
                    forcedStartDay = _rndDay;
                    startDay = _rndDay;
                }
                else
                {
                    startDay = forcedStartDay;
                }
            }
            startDay += GConfig.I.DayOffsetForGameStart - 1;
            return startDay;
        } 
    }

    public bool CannotLose { get { return allowTestingValues && cannotLose; } }

    /// <summary>
    /// A `forcedDay` of 0 means the current game day; each gameplay scale's flow is set to its
    /// target value for that day.
    /// </summary>
    public void ForceScalesAtThreatTarget(int forcedDay = 0)
	{
        if(forcedDay == 0)
            forcedDay = Game.CurrentDay;

        foreach (ScaleDefinition sDef in Game.I.scalesHandler.GameplayScales)
        {
            int targetValue = Game.I.scalesHandler.GetScaleTargetValue(sDef, forcedDay);
            Game.I.scalesHandler.SetFlowValue(sDef, targetValue);
        }
    }

    /// <summary>
    /// Zeroes the flow value and also the seasonal, snowball and temporary parts stored in each
    /// balance's save data, so no leftover component remains.
    /// </summary>
    public void ForceScalesAtZero()
    {
        foreach (ScaleDefinition sDef in Game.I.scalesHandler.GameplayScales)
        {
            Game.I.scalesHandler.SetFlowValue(sDef, 0);
            Game.I.scalesHandler.GetBalance(sDef).saveData.seasonalValue = 0;
            Game.I.scalesHandler.GetBalance(sDef).saveData.snowballValue = 0;
            Game.I.scalesHandler.GetBalance(sDef).saveData.temporaryValue = 0;
        }
    }

    /// <summary>
    /// A forced scenario is installed first. Then exactly one of three sources sets the starting
    /// flows, in priority order: random values, threat targets for `StartDay`, or the
    /// `startingScales` pairs.
    /// </summary>
    public void InitCheatScales()
    {
        if (!allowTestingValues) return;

        if (forcedScalesScenario != null)
        {
            Game.I.scalesHandler.forcedScenario = forcedScalesScenario;
            Game.I.scalesHandler.InitialiseScaleScenario();
        }

        if (rndStartScales || rndEverything)
        {
            foreach (ScaleDefinition sDef in Game.I.scalesHandler.GameplayScales)
            {
                Game.I.scalesHandler.SetFlowValue(sDef, CRandom.I.IntControlled(0, 11));
            }
        }
        else if(forceScalesAtThreatTarget)
        {
            foreach (ScaleDefinition sDef in Game.I.scalesHandler.GameplayScales)
            {
                int targetValue = Game.I.scalesHandler.GetScaleTargetValue(sDef, StartDay);
                Game.I.scalesHandler.SetFlowValue(sDef, targetValue);
            }
        }
        else
        {
            foreach (var sp in startingScales)
            {
                Game.I.scalesHandler.SetFlowValue(sp.scale, sp.value);
            }
        }
    }

    /// <summary>
    /// Grants exactly the progression still needed for the next unlock, credited to the first
    /// gameplay scale, then shows the unlocks it triggers.
    /// </summary>
    public IEnumerator TestAddUnlockPointsCO()
    {
        var needed = Game.I.PlayerProfileData.ProgressionTargetPerNextUnlock;
        var scale = Game.I.scalesHandler.GameplayScales.FirstOrDefault();
        yield return Game.I.passTurnController.UpdateUnlockGemsCO(needed, scale, true);
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }

    /// <summary>
    /// Order matters here. `_rndDay` is cleared before `InitCheatScales`, which may read `StartDay`
    /// and so rolls the new day. Pips are spawned before creatures, and the season jump happens
    /// after all spawns.
    /// </summary>
    public void StartGameTestGameActions()
    {
        if (!allowTestingValues) return;

        Game.I.difficultyHandler.SetDifficultyChoice(forcedDifficulty);
        _rndDay = 0;
        InitCheatResources();
        InitCheatScales();
        InitCheatPips();
        InitCheatCreatures();

        if (forcedSeason != Season.NONE)
            Game.I.SetDay(GConfig.I.FirstSeasonDays*(int)forcedSeason - 1);

        if (testAddEventConstraints)
            InitTestEventsConstraints();
        }

    /// <summary>
    /// Adds the test constraints of every forced prediction event.
    /// </summary>
    void InitTestEventsConstraints()
    {
       foreach (var eDef in forcedPredictionEvents)
        {
            eDef.TestAddConstraints();
        }
    }

    void InitCheatResources()
    {
        Game.I.resourcesHandler.AddCheatResources(bonusResources.ToList());
    }

    /// <summary>
    /// In random mode, this overwrites the serialized `bonusPips`, `bonusVIPs` and `bonusJobs` with
    /// fresh picks; the same definition may be chosen more than once. Unity's `Random.Range(1, 10)`
    /// gives 1 to 9 pips, and `Random.Range(1, 4)` gives 1 to 3 VIPs or jobs.
    /// </summary>
    void InitCheatPips()
	{
        if(rndStartPips || rndEverything)
        {
            bonusPips = Random.Range(1, 10);
            bonusVIPs.Clear();
            int vipNum = Random.Range(1, 4);
            var allVIPs = DefinitionsHelper.GetAllDefinitions<VipDefinition>();
            for (int i = 0; i < vipNum; i++)
            {
                bonusVIPs.Add(RandomUtilities.ChooseOne<VipDefinition>(allVIPs));
            }
            bonusJobs.Clear();
            int jobNum = Random.Range(1, 4);
            var allJobs = DefinitionsHelper.GetAllDefinitions<JobDefinition>();
            for (int i = 0; i < jobNum; i++)
            {
                bonusJobs.Add(RandomUtilities.ChooseOne<JobDefinition>(allJobs));
            }


            if (CRandom.I.RollControlled(0.5f))
                forcedCSS = RandomUtilities.ChooseOne<CreatureSpecialStateDefinition>(DefinitionsHelper.GetAllDefinitions<CreatureSpecialStateDefinition>());
        }

        // Every spawned pip, whether plain, VIP, race or job, is placed at a random point inside
        // the grid.
        for (int i = 0; i < bonusPips; i++)
		{
            Pipo p = Game.I.pipsHandler.SpawnNewPip();
            p.SetPos(Game.I.grid.GetRandomInsidePoint());
        }
        for (int i = 0; i < bonusVIPs.Count; i++)
        {
            Pipo p = Game.I.pipsHandler.SpawnNewPip();
            p.SetVIP(bonusVIPs[i]);
            p.SetPos(Game.I.grid.GetRandomInsidePoint());
        }
        for (int i = 0; i < bonusRaces.Count; i++)
        {
            Pipo p = Game.I.pipsHandler.SpawnNewPip();
            p.SetRace(bonusRaces[i]);
            p.SetPos(Game.I.grid.GetRandomInsidePoint());
        }
        for (int i = 0; i < bonusJobs.Count; i++)
        {
            Pipo p = Game.I.pipsHandler.SpawnNewPip();
            p.SetJob(bonusJobs[i]);
            p.SetPos(Game.I.grid.GetRandomInsidePoint());
        }
        // Applies the state to a rounded share of the alive adults, picked without repeats. For
        // example, 7 pips with `percentForcedCSS` 0.5 gives `RoundToInt(3.5)` = 4 pips; with the
        // default of 1, every alive adult gets it.
        if(forcedCSS != null)
        {
            List<Pipo> pips = Game.I.pipsHandler.GetAllAliveAdultPips();
            pips = RandomUtilities.RouletteSelectNonRepeating(Mathf.RoundToInt(pips.Count * percentForcedCSS), pips);
            foreach (var pipo in pips)
            {
                pipo.AddSpecialState(forcedCSS);
            }
        }

        if (forcedMorph != null)
        {
            foreach (Pipo p in Game.I.pipsHandler.GetAllAliveAdultPips())
            {
                p.SetMorphed(forcedMorph);
            }
        }

        // Runs after the `bonusRaces` spawns, so any of them returned as alive adults have their
        // race replaced by `forcedRace`.
        if (forcedRace != null)
        {
            foreach (Pipo p in Game.I.pipsHandler.GetAllAliveAdultPips())
            {
                p.SetRace(forcedRace);
            }
        }
    }

    /// <summary>
    /// Resource values are recomputed once after all bonus creatures exist.
    /// </summary>
    void InitCheatCreatures()
    {
        foreach (var def in bonusCreatures)
        {
            Game.I.creaturesHandler.SpawnCreature(def);
        }
        Game.I.CreaturesResourcesHandler.UpdateResourceValues();
    }

    /// <summary>
    /// Village size that `PerTurnTestGameActions` trims down to when `killPipsUntilMax` is on.
    /// </summary>
    public int maxPips = 1;

    public void PerTurnTestGameActions()
	{
        if (!allowTestingValues) return;

        // Kills random pips one at a time until the village size is at most `maxPips`; the loop
        // depends on each kill lowering `VillageSize`.
        if (killPipsUntilMax)
        {
            while (Game.I.pipsHandler.VillageSize > maxPips)
            {
                Game.I.pipsHandler.GetRandomPip().Kill(false, NotificationType.NONE, true, true);
            }
        }
    }

	/// <summary>
	/// The visuals test runs before the `allowTestingValues` check, so it works even when testing
	/// values are off.
	/// </summary>
	public void InitCheatBuildings()
	{
        if(testBuildingVisuals)
        {
            // `unlockEverything` is forced on while every building is placed, then restored from
            // `wasUnlocked` afterwards.
            var wasUnlocked = unlockEverything;
            unlockEverything = true;
            Game.I.mapController.FillWithBase();

            int tIndex = 0;
            var terrains = Game.I.mapController.GetAllInnerTerrains();
            // Walks the first nine `BuildingType` values, skipping `UNDEFINED` and `Special`. Each
            // definition of each sub-type is built, in sorted order, on the next inner terrain,
            // and gets a paused creature of its job.
            for (int i = 0; i < 9; i++)
            {
                var bType = (BuildingType)i;
                if(bType != BuildingType.UNDEFINED && bType != BuildingType.Special)
                {
                    foreach (var bType2 in BuildingTypesHelper.GetBuildingType2ListFor(bType))
                    {
                        var defs = Game.I.buildingsHandler.GetDefinitionsOfType2(bType2);
                        SimplerBuildingViewer.SortBuildingDefs(defs);
                        foreach(var def in defs)
                        {
                            Cat.Debug.Log("Testing visuals for " + def.name);

                            var b = Game.I.buildingsHandler.InstantBuildBuilding(terrains[tIndex++], def);
                            Game.I.creaturesHandler.SpawnCheatCreatureAt(b, def.jobDefinition).PauseWalking();
                        }
                    }
                }
            }
            unlockEverything = wasUnlocked;

        }

        if (!allowTestingValues) return;

        if (forcedBSS != null)
        {
            foreach (var building in Game.I.buildingsHandler.ActivableBuildings())
            {
                building.AddSpecialState(forcedBSS);
            }
        }

        // Builds the extra instant buildings before random filling, so the filler counts them as
        // already present.
        if (spawnInstantBuildings)
		{
            Game.I.researchRandomizer.RandomlyBuildAll(additionalInstantBuildings, true, true);
		}

        if (rndStartBuildings || rndEverything)
		{
            Game.I.researchRandomizer.RandomlyBuildUntilFull(fillWithNBuildings);
        }
    }

    /// <summary>
    /// Marks the additional buildings as known; this needs both testing values and
    /// `spawnInstantBuildings` to be on.
    /// </summary>
    public void EnableKnowledgeOfInitialBuildings()
	{
        if (!allowTestingValues) return;
        if (spawnInstantBuildings == false) return;


        foreach (BuildingDefinition bDef in additionalKnownBuildings)
        {
            Game.I.researchHandler.EnableKnowledgeOfBuilding(bDef, false);
        }
    }

    /// <summary>
    /// Delegates to `CheatConfig`, which `Initialise` creates on the main or scenario instance.
    /// </summary>
    public  bool CheckCheat(string cheat)
    {
        return this.CheatConfig.CheckCheat(cheat);
    }

    [ContextMenu("Test Add Constraints")]
    public void TestAddConstraints()
	{
        testEvent.TestAddConstraints();
        Debug.LogError("Added constraints of event " + testEvent.name);
    }

    /// <summary>
    /// Fails early when the event's expansion does not match. Otherwise it turns on verbose choice
    /// status, applies this config's filters, and logs the verdict together with the event's
    /// `statusDict` entry.
    /// </summary>
    [ContextMenu("Test Can Choose Event")]
    public void TestCanChooseEvent()
    {
        if(!testEvent.MatchesExpansions)
		{
            Debug.LogError($"NO choose {testEvent.name}\n Expansion is {testEvent.expansion}");
            return;
		}
        DConfig.I.eventVerboseChoiceStatus = true;


        Game.I.eventController.EventChoiceFilters = this.EventChoiceFilters;
        bool canChoose = Game.I.eventController.CanChooseNext(testEvent, false);
		string statusStr = canChoose ? "YES " : "NOT ";

		Debug.LogError($"{statusStr}choose {testEvent.name}\n " + Game.I.eventController.statusDict[testEvent]);
	}


	[ContextMenu("Test Event Execution (no anim)")]
    public void TestEventExecution()
    {
        if (testEvent == null)
        {
            Debug.Log("NO event set.");
            return;
        }

        StartCoroutine(TestEventExecutionCO());
    }

    System.Collections.IEnumerator TestEventExecutionCO()
    {
        Debug.Log("TESTING event execution " + testEvent.name);
        yield return TestEventExecutionCO(testEvent);
    }

    /// <summary>
    /// Zeroes anticipation time and pauses the game while the event is forced. Unpausing happens
    /// only if the forced execution finishes without throwing.
    /// </summary>
    System.Collections.IEnumerator TestEventExecutionCO(EventDefinition eDef)
    {
        FlowConfig.I.globalAnticipationTime = 0;
        Game.I.SetPaused(true);

        Game.I.eventController.EventChoiceFilters = this.EventChoiceFilters;
        var eC = Game.I.eventController;
        yield return eC.ForceEventExecutionCO(eDef);

        Game.I.SetPaused(false);
    }

    [ContextMenu("Test Event Execution (with anim)")]
    public void TestEventExecutionWithAnim()
    {
        if (testEvent == null)
        {
            Debug.Log("NO event set.");
            return;
        }

        StartCoroutine(TestEventExecutionWithAnimCO());
    }

    System.Collections.IEnumerator TestEventExecutionWithAnimCO()
    {
        Debug.Log("TESTING event execution (with anim) " + testEvent.name);
        yield return TestEventExecutionWithAnimCO(testEvent);
    }

    /// <summary>
    /// Unlike the no-animation path, this adds the event before forcing it and does not apply this
    /// config's choice filters.
    /// </summary>
    System.Collections.IEnumerator TestEventExecutionWithAnimCO(EventDefinition eDef)
    {
        FlowConfig.I.globalAnticipationTime = 0;
        Game.I.SetPaused(true);

        var eC = Game.I.eventController;
        yield return eC.AddAndForceEventCO(eDef);

        Game.I.SetPaused(false);
    }

    [ContextMenu("Test Anim Event Sequence")]
    private void TestAnimEventSequence()
    {
        if (testEventSequence == null || testEventSequence.Length == 0)
        {
            Debug.Log("NO anim event sequence set.");
            return;
        }

        StartCoroutine(TestAnimEventSequenceCO());
    }

    /// <summary>
    /// Runs one event per invocation and then advances `testEventSeqIndex`, wrapping to 0, so
    /// repeated menu clicks step through the sequence. Whether animation plays follows
    /// `testAllWithAnimation`.
    /// </summary>
    System.Collections.IEnumerator TestAnimEventSequenceCO()
    {
        var eDef = testEventSequence[testEventSeqIndex];
        Debug.Log("TESTING anim event " + eDef.name);


        FlowConfig.I.globalAnticipationTime = 0;
        Game.I.SetPaused(true);

        var eC = Game.I.eventController;
        yield return  eC.ForceEventExecutionCO(eDef, testAllWithAnimation);
            
        Game.I.SetPaused(false);
        testEventSeqIndex++;
        if (testEventSeqIndex >= testEventSequence.Length)
            testEventSeqIndex = 0;
    }

    [ContextMenu("Test Event Prediction")]
    public void TestEventPrediction()
    {
        if (testEvent == null)
        {
            Debug.Log("NO event set.");
            return;
        }

        StartCoroutine(TestEventPredictionCO());
    }

    /// <summary>
    /// Queues the test event directly as a risk prediction instead of executing it.
    /// </summary>
    System.Collections.IEnumerator TestEventPredictionCO()
    {
        Debug.Log("TESTING event prediction " + testEvent.name);
        var prediction = new EventPrediction(1, testEvent, PredictionType.Risk);
        var eC = Game.I.eventController;
        yield return eC.DirectAddNewPredictionCO(prediction);
    }

    [ContextMenu("Test Mini Anim - Waypoint")]
    public void TestMiniAnimWaypoint()
    {
        TestMiniAnimWaypoint(Vector3.zero, true, true, false);
    }

    /// <summary>
    /// A `customPos` of `Vector3.zero` means no custom position. The animation component is reused
    /// if it already exists on this GameObject, so settings from the previous call are overwritten.
    /// </summary>
    public void TestMiniAnimWaypoint(Vector3 customPos, bool unobstructedVision = true, bool waitForArrival = true, bool waypointCloseToTarget = false)
    {
        var miniAnim = gameObject.GetOrAddComponent<MoveToWaypointMiniAnimation>();
        miniAnim.useCustomPosition = customPos != Vector3.zero;
        miniAnim.customWorldPos = customPos;
        miniAnim.unobstructedVision = unobstructedVision;
        miniAnim.waitForArrival = waitForArrival;
        miniAnim.waypointCloseToTarget = waypointCloseToTarget;
        miniAnim.waypointSlotPosition = WaypointSlotPosition.CircleAroundFirst;
        Game.I.GameCutscenesHandler.TestMiniAnim(miniAnim);
    }

    [ContextMenu("Test All Events")]
    public void TestAllEvents()
    {
        StartCoroutine(TestAllEventsCO());
    }

    [ContextMenu("Clear fine events")]
    public void ClearFineEvents()
    {
        fineEvents.Clear();
    }

    /// <summary>
    /// Saves the game first, then for each candidate event adds constraints, checks choosability,
    /// and (unless `testCanChooseOnly`) executes it with reloads in between. At the end it logs
    /// unselectable, exception and fine lists and reloads the save.
    /// </summary>
    public IEnumerator TestAllEventsCO()
    {
        Game.I.eventController.testingString = "Event Testing Report:";
        List<EventDefinition> eDefs = Game.I.eventController.GetAllEventDefinitions_FixedToo();


        IsTestingEvents = true;
        DConfig.I.eventExecutionChecks = true;
        DConfig.I.autoAdvanceChoice = true;
        DConfig.I.eventChoiceVerbose = false;
        DConfig.I.eventVerboseChoiceStatus = true;
        // The time scale is raised so animated runs finish quickly.
        Time.timeScale = 50;

        Game.I.TryToSaveGame();

        // Selects a batch of the list; for example, `nToTest` 100 and `groupToTest` 2 start at
        // index 200. `testAllEvents` instead starts at 0 and overwrites the `nToTest` field with
        // the full count.
        int startIndex = nToTest * groupToTest;
        if (testAllEvents)
        {
            startIndex = 0;
            nToTest = eDefs.Count;
        }

        string strUnselectable = $"Events that could not be selected:";
        string strExceptions = $"Events that gave exceptions:";
        string strFine = $"Events that are fine:";

		

        int nTested = 0;
        // `nTested` counts only executed events, so skipped and unselectable ones do not use up
        // the batch size.
        for (int iEv = startIndex; iEv < eDefs.Count && nTested < nToTest; iEv++)
        {
            // Skips internal, fake and expansion-mismatched events, as well as those already
            // recorded as fine.
            if (eDefs[iEv].isInternal || eDefs[iEv].isFake || fineEvents.Contains(eDefs[iEv]) || !eDefs[iEv].MatchesExpansions)
                continue;

			// Yields a frame before each checked event so logs and state settle between runs.
			yield return null;
			bool allIsFine = true;

			if (testAddEventConstraints)
				eDefs[iEv].TestAddConstraints();
            Debug.LogWarning($"CHECKING EVENT: {eDefs[iEv].name}({iEv}/{eDefs.Count})");


            Game.I.eventController.EventChoiceFilters = this.EventChoiceFilters;

			if (!Game.I.eventController.CanChooseNext(eDefs[iEv], false))
            {
				strUnselectable += "\n" + eDefs[iEv].name;
				Debug.LogError($"Cannot  choose {eDefs[iEv].name}\n " + Game.I.eventController.statusDict[eDefs[iEv]]);
				continue;
			}

			if (!testCanChooseOnly)
			{
                // Reloads the save whenever `nTested` is a multiple of `nToTestBeforeLoad`, except
                // at the batch start. With the default of 1, this happens before every executed
                // event after the first, so each runs on a fresh copy of the saved state.
                if (iEv != startIndex && nTested % nToTestBeforeLoad == 0)
                {
                    Game.I.startGameController.LoadGame_Immediate(true);
                }
                nTested++;

                // The callback receives the exception thrown inside the coroutine, or null. A
                // non-null value records the event as failing through the captured `allIsFine`.
                yield return CoroutineUtils.StartThrowingCoroutine(true, this, (testAllWithAnimation) ? TestEventExecutionWithAnimCO(eDefs[iEv]) : TestEventExecutionCO(eDefs[iEv]),
                    (ex) => 
                    {
                        if (ex != null) 
                        {
                            strExceptions += "\n" + eDefs[iEv].name;
                            Debug.LogError($"EXCEPTION FOR EVENT " + eDefs[iEv].name + "\n" + ex.Message);
                            allIsFine = false;
                        }
                    }
                );
			    if (allIsFine == false) continue;
			}


			// When `testCanChooseOnly` is set, passing the choosability check alone is enough to
			// be recorded as fine.
			if (allIsFine)
            {
                strFine += "\n" + eDefs[iEv].name;
                fineEvents.Add(eDefs[iEv]);
            }
                
        }

        Debug.LogError(strUnselectable);
        Debug.LogError(strExceptions);
        Debug.LogError(strFine);
        IsTestingEvents = false;
        Debug.LogError(Game.I.eventController.testingString);
        Debug.LogError("Execution issues:\n"+ Game.I.eventController.executionIssues);

        // Restores the state saved at the start, discarding whatever the last tested event
        // changed.
        Game.I.startGameController.LoadGame_Immediate(true);
    }

    [ContextMenu("Toggle VSynch")]
    public void ToggleVSynch()
    {
        // Any value other than 2 becomes 2, so this toggles between vsync off and syncing every
        // second vertical blank.
        if (QualitySettings.vSyncCount == 2)
            QualitySettings.vSyncCount = 0;
        else
            QualitySettings.vSyncCount = 2;
    }

    [ContextMenu("Kill Rnd Pip")]
    public void KillRndPip()
    {
        // Kills one random alive pip with the same arguments as `PerTurnTestGameActions`.
        var pip = RandomUtilities.ChooseOne(Game.I.pipsHandler.GetAllAlivePips_NoAlloc());
        pip.Kill(false, NotificationType.NONE, true, true);
    }

    [ContextMenu("Remove dead Pips")]
    public void RemoveDeadPips()
    {
        foreach(var pip in Game.I.pipsHandler.GetAllDeadPips())
            pip.FinalDestroy();
    }

    [ContextMenu("Remove wrong Pips")]
    public void RemoveWRongPips()
    {
        // Destroys creatures that are `Pipo` instances but missing from the pips handler's list,
        // leaving the two handlers consistent.
        foreach (var c in Game.I.creaturesHandler.GetAllCreatures())
        {
            if(c is Pipo && !Game.I.pipsHandler.GetAllPips().Contains<Creature>(c))
            {
                c.FinalDestroy();
            }
        }
    }

    void Update()
    {
        // Shift+K reload is available only in the editor or experimental builds.
        if (VersionChecker.EXPERIMENTAL || Application.isEditor)
        {
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.K))
            {
                StartCoroutine(RefreshLocalizationCO());
            }
        }
    }

    /// <summary>
    /// Reloads texts from the sheets first, then refreshes the displayed language so the new
    /// strings appear.
    /// </summary>
    private IEnumerator RefreshLocalizationCO()
    {
        yield return LocalizationEngine.LoadFromSheetsCO();
        LocalizationEngine.RefreshPostLanguageChange();
    }
}
