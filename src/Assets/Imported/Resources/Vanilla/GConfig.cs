using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;

public class GConfig : MonoBehaviour
{
    static Ref<GConfig> _Instance;
    public static GConfig I { get { return _Instance.reference; } }

    /// <summary>
    /// Searches the loaded scenes only while the holder is empty, so repeated calls keep the first
    /// instance found. If the scene has no GConfig, FindObjectOfType yields null, and that null is
    /// what gets passed to Set.
    /// </summary>
    public static void Define()
    {
        if (_Instance.isNull)
            _Instance.Set(FindObjectOfType<GConfig>());
    }

    /// <summary>
    /// Tutorial flag, false at start. SetupForTutorialGame sets it, while SetupForNormalGame and
    /// StopTutorial both clear it, so ending a tutorial and starting a normal game leave the same
    /// state.
    /// </summary>
    bool _isTutorialGame = false;
    public bool IsTutorialGame { get { return _isTutorialGame; } }
    public void SetupForTutorialGame() { _isTutorialGame = true; }
    public void SetupForNormalGame() { _isTutorialGame = false; }
    public void StopTutorial() { _isTutorialGame = false; }

    /// <summary>
    /// Read only by IsSteamEnabled, and only while Application.isEditor is true. In a player build,
    /// enableSteam alone decides.
    /// </summary>
    public bool enableSteamInEditor = false; // toggle this to allow the steam API to connect in editor

    [Header("Stores")]
    public bool enableSteam = true;
    public bool enableContentUnlocks = false;
    /// <summary>
    /// Demo mode overrides the inspector: the raw enableAchievements and enableHighscores fields
    /// declared under Systems only take effect while demoEnabled is false.
    /// </summary>
    public bool EnableAchievements { get { return enableAchievements && !demoEnabled; } }
    public bool EnableHighscores { get { return enableHighscores && !demoEnabled; } }
    public bool enableBossGoodChoice = false;
    public bool enableDeadGameplay = false;
    public bool enableMechanicsUnlock = false;
    public bool enableTutorialInGame = false;
    public bool enableNarrations = false;
    public bool enableScreenshotKeys = false;
    public bool enableHistorySaving = false;
    public bool enableHistorySending = false;
    public bool enableIntroTexts = false;
    public bool enableDailyUnlock = false;
    public bool enableNobles = false;
    public bool enableManualUnlocks = false;
    public bool enableMultipleProfiles = false;

    [Header("Features")]
    public bool enableResearch = true;
    public bool enablePredictions = true;
    public bool enableEvents = true;
    public bool enableApocalypse = true;
    public bool enableExpeditions = true;
    public bool enableElders = true;
    public bool enableAgepedia = true;
    public bool enableTutorial = true;
    public bool enableHints = true;
    public bool enableAutoBugReport = true;
    public bool enableErrorLogging = true;
    public bool enableEasyDifficulty = true;
    /// <summary>
    /// Fixed to true, so the inspector cannot switch picking off. EnableControllerSupport below
    /// works the same way.
    /// </summary>
    public bool enablePicking { get { return true; } }
    /// <summary>
    /// Needs both the lowercase inspector field and a MechanicsHandler unlock named "Elders". Code
    /// that reads enableElders directly skips the unlock check.
    /// </summary>
    public bool EnableElders { get { return enableElders && MonoSingleton<MechanicsHandler>.I.HasUnlocked("Elders", true); } }
    public bool EnableControllerSupport { get { return true; } }
    public bool enableScreenshots = true;
    public bool enableGraphs = true;
    public bool enableRecaps = true;
    public bool enableDynamicDetailsUI = true;
    public bool enableStartPipTraits = true;
    public bool betaEnabled = false;
    public bool demoEnabled = false;
    public bool influencerVersion = false;

    [Foldout("Gameplay - Frames", true)]
    [Header("Gameplay - Frames")]
    public float FrameRate = 30f;
    /// <summary>
    /// Seconds per frame as the reciprocal of FrameRate, for example 30 gives about 0.0333. A
    /// FrameRate of 0 gives float infinity rather than an exception.
    /// </summary>
    public float frameTime { get { return 1f / FrameRate; } }

    /// <summary>
    /// Returns 14 without nobles and 20 with them; no other value is possible.
    /// </summary>
    public int TierCutoff
    {
        get
        {
            if (!enableNobles)
                return 14;
            else
                return 20;
        }
    }
    /// <summary>
    /// The forced holiday only applies when OConfig allows holiday changes; HolidayVersion checks
    /// that switch first.
    /// </summary>
    public bool UseForcedHolidayVersion = false;
    public HolidayVersion ForcedHolidayVersion;

    /// <summary>
    /// Static, so one list is shared by every instance, and Unity does not serialize it from the
    /// inspector. It starts out holding only BASE.
    /// </summary>
    public static List<GameExpansion> loadedExpansions = new List<GameExpansion> { GameExpansion.BASE };

    /// <summary>
    /// Bounds of the Halloween window, both compared inclusively against DateTime.Now in local
    /// time. They are midnight values, so the last day counts only at its first instant.
    /// </summary>
    static DateTime startHalloween = new DateTime(2023, 10, 25);
    static DateTime endHalloween = new DateTime(2023, 11, 1);
    /// <summary>
    /// Checks in a fixed order. If OConfig disallows holiday changes, the result is Base even when
    /// a forced version is set. Otherwise a forced version wins, then the clock window, and Base is
    /// the fallback.
    /// </summary>
    public HolidayVersion HolidayVersion
    {
        get
        {
            if (!OConfig.Instance.allowHolidayChanges)
                return HolidayVersion.Base;
            if (UseForcedHolidayVersion)
                return ForcedHolidayVersion;

            if (DateTime.Now >= startHalloween && DateTime.Now <= endHalloween)
                return HolidayVersion.Halloween;
            return HolidayVersion.Base;
        }
    }

    /// <summary>
    /// Each Enabled* property uses the inspector flag as a hard gate and only reads the PConfig
    /// setting when the flag is true. For example, enableResearch false gives false even when
    /// PConfig.ResearchEnabled is true.
    /// </summary>
    public bool EnabledResearch
    {
        get
        {
            if (!enableResearch)
                return false;
            return PConfig.I.ResearchEnabled.Get();
        }
    }
    public bool EnabledPredictions
    {
        get
        {
            if (!enablePredictions)
                return false;
            return PConfig.I.PredictionsEnabled.Get();
        }
    }
    /// <summary>
    /// Unlike the Enabled* properties, this has no inspector gate and forwards the PConfig value as
    /// it is.
    /// </summary>
    public bool ConsiderOptionalScaleChanges { get { return PConfig.I.ConsiderBonusScaleChanges.Get(); } }
    public bool EnabledExpeditions
    {
        get
        {
            if (!enableExpeditions)
                return false;
            return PConfig.I.ExplorationEnabled.Get();
        }
    }
    public bool EnabledApocalypse
    {
        get
        {
            if (!enableApocalypse)
                return false;
            return PConfig.I.ApocalypseEnabled.Get();
        }
    }
    public bool EnabledEvents
    {
        get
        {
            if (!enableEvents)
                return false;
            return PConfig.I.EventsEnabled.Get();
        }
    }

    /// <summary>
    /// In the editor, both enableSteamInEditor and enableSteam must be true; outside the editor
    /// only enableSteam counts. An editor run with enableSteamInEditor true and enableSteam false
    /// still returns false.
    /// </summary>
    public bool IsSteamEnabled()
    {
        if (Application.isEditor && !enableSteamInEditor)
            return false;
        return enableSteam;
    }

    [Header("EA")]
    public bool eaEnabled = false;
    public int eaUnlockedUpToGroup = 0;

    [Foldout("Systems", true)]
    [Header("Systems")]
    public bool enableLoading = true;
    public bool enableStatistics = true;
    /// <summary>
    /// These raw flags are read through EnableAchievements and EnableHighscores, which also require
    /// demoEnabled to be false.
    /// </summary>
    public bool enableAchievements = true;
    public bool enableHighscores = true;
    [Foldout("Gameplay - Saving", true)]
    [Header("Gameplay - Saving")]
    public bool autoSaveAtQuit = true;
    public bool autoSaveEachTurn = false;
    public bool deleteSaveWhenLoading = false;
    public bool useEncryption = true;
    public bool useCloudSaves = true;
    public bool quitAtAnyTime = true;

    public ElderDefinition defaultElderDefinition;

    [Foldout("Gameplay - Map", true)]
    [Header("Gameplay - Map")]
    public bool useMoreVariedSeed;
    public bool replaceOuterWalkableWithForest = true;
    public int erodeCorners = 18;
    public bool createRandomClumps = true;
    public TerrainDefinition baseTerrainDef;
    public bool createRiver = true;
    public float riverChance = 0.5f;
    public float terrainRndOffset = 0;
    public int terrainAddedClumpSize = 0;
    public MapNoiseLayer grassLayer;
    public MapNoiseLayer forestLayer;
    public MapNoiseLayer lakeLayer;
    public MapNoiseLayer mountainLayer;
    public MapNoiseLayer wetlandsLayer;
    public MapNoiseLayer highTerrainLayer;
    public MapNoiseLayer bountyLayer;
    public MapNoiseLayer[] bonusLayers;

    public bool dynamicOuterTerrains = true;
    public bool forcedOuterBorderTiles = true;
    public bool forcedOuterLands = true;
    public float outerLandsChance = 0.5f;
    public bool outerForceFirstRow = true;
    public bool checkEnoughTiles = true;
    public float outStructureChance = 0.5f;

    [Header("Special Tiles Offsets")]
    public float copperOreOffset = 0.05f;
    public float goldOreOffset = -0.1f;
    public float ironOreOffset = 0;
    public float highlyFertileOffset = 0.1f;
    public float undergroundWaterOffset = 0;

    [Foldout("Gameplay - Events", true)]
    [Header("Gameplay - Events")]
    public bool firstEventAlwaysHappens = true;
    public bool delayAppearanceOfEvents = true;
    public bool FizzledEventsFallbackIntoRealEvents = true;
    public bool PreventedBecomesLucky = true;
    public int NSteeringVisions = 2;
    public float CircumstantialPredictionEmptyAt = 20;
    public float CircumstantialPredictionFullAt = 100;
    public float RNDLuckyMinorPredictionChance = 0.33333334f;
    public bool FallbackFlowsToWeathersOrRisks = true;
    public bool AlwaysFateChainEvents = true;
    public int continuousEventsTurns = 4;
    public int eventCooldownZeroThreshold = 5;
    public float EffectMultiplier_Good = 1f;
    public float EffectMultiplier_Bad = 1f;
    public float EffectMultiplier_Mini = 1f;
    public int ThresholdForRndPredictions = 3;
    public int MaxChainDepth = 3;
    public bool randomizeThreatDelta = false;
    public bool RandomClassChances = false;
    public bool EnableExclusiveChains = false;
    public bool RevertToLowerScaleThreats = false;

    public bool LuckyEventChanceEnabled = false;
    public bool EnableAugurChoice = false;
    public bool EnableProphecyPowers = false;
    public bool EnableRNDPredictions = false;
    public bool EnableCircumstantialPredictions = false;
    public bool EnableRNDLuckyMinorPredictions = false;
    public bool PreferEventsThatChainAtLowDepth = false;
    public bool AllowMinorBadEventsBasedOnStrength = false;
    public bool AllowMinorLuckyEventsBasedOnStrength = false;

    public bool ManualAttackValues = false;
    public bool SquareMinusOneAttackValues = false;
    public bool GeometricAttackValues = false;
    public bool SquareAttackValues = false;

    public bool AllEventsArePreventable = false;
    public bool DangerDefinesEventStrength = false;
    public bool EventStrengthCountsVillageSize = false;

    public EventChoiceFilters DefaultEventFilters;
    public bool LimitChainDepth = false;

    public EventDefinition DemoBadBossEventManyPips;
    public EventDefinition DemoBadBossEventFewPips;
    public EventDefinition DemoGoodBossEvent;

    /// <summary>
    /// Base turn counts such as 4, 20, 10, 30 and 8 go through GameSpeedHandler.II.Adjust, so the
    /// actual numbers depend on the current game speed and are recomputed on every read.
    /// </summary>
    public int CircumstantialPredictionTurns { get { return GameSpeedHandler.II.Adjust(4); } }
    public bool EventStrengthUsesOnlyBadGems { get { return false; } }
    /// <summary>
    /// True exactly when the static Config.IN_TUTORIAL_SCENE flag is set; there is no inspector
    /// field behind it.
    /// </summary>
    public bool UseForcedEventSequence { get { return Config.IN_TUTORIAL_SCENE; } }
    /// <summary>
    /// Private raw value: TurnsBeforeApocalypseVision plus PredictionTurns. The public
    /// TurnsBeforeEventsStart adds the delayAppearanceOfEvents gate on top.
    /// </summary>
    int turnsBeforeEventsStart { get { return TurnsBeforeApocalypseVision + PredictionTurns; } }
    public int weatherEventsTurnsBad { get { return GameSpeedHandler.II.Adjust(20); } }
    public int weatherShortEventsTurns { get { return GameSpeedHandler.II.Adjust(10); } }
    public int weatherEventsTurnsGood { get { return GameSpeedHandler.II.Adjust(30); } }
    public bool SeasonsPredictedFromTheStart = false;
    public float EventClassHotnessBonus { get { return PConfig.I.EventClassHotnessBonus.Get(); } }
    public float EventClassHotnessMinimum { get { return PConfig.I.EventClassHotnessMinimum.Get(); } }
    public int eventCooldownTurns { get { return GameSpeedHandler.II.Adjust(8); } }
    public int eventHotnessTurns { get { return GameSpeedHandler.II.Adjust(8); } }
    public float EventGoodChance { get { return PConfig.I.EventGoodChance; } }
    public float EventScoreDifficultyAdaptation = 0;

    [Foldout("Gameplay - Score", true)]
    [Header("Gameplay - Score")]
    public HighscoreParams ScoreParams;

    public bool unlockAllEventsFromStart = false;

    [Foldout("Gameplay - Buildings", true)]
    [Header("Gameplay - Buildings")]
    public bool DisallowBuildingIfRequirementsAreNotMet = false;
    public bool inactiveBuildingsCountForTraits = false;
    public bool autoSpawnInitialWood = false;
    public bool autoSpawnInitialFood = false;
    public bool autoSpawnInitialAbandoned = false;
    public bool keepBuildersOnTheJob = false;
    public bool keepTrainedOnTheJob = false;
    public bool autoReplant = false;
    public bool autoSwitchTask = false;
    public bool autoSwitchPlants = false;
    public bool pavementsConnectToCenter = false;
    public bool canBuildWithZeroOutput = false;

    [Header("Gameplay - Buildings - Menu")]
    public bool hideBuildingMenuWhenActingOnBuildings = false;

    [Foldout("Gameplay - Special States", true)]
    [Header("Gameplay - Special States")]
    public bool allowMultipleSpecialStates = false;

    [Header("Visuals - Buildings")]
    public int BuildingRndOffsetX = 0;
    public int BuildingRndOffsetY = 0;

    public bool randomizeAndHideResearch = false;
    public bool randomResearchChoices = false;

    /// <summary>
    /// Marked Serializable so the entries of tierBuildResources can be edited and saved in the
    /// inspector. Each entry pairs a resource type with a minimum tier index and an enabled flag.
    /// </summary>
    [Serializable]
    public class TierBuildResource
    {
        public ResourceType resType;
        public int minTierIndex;
        public bool enabled;
    }
    public List<TierBuildResource> tierBuildResources;

    [Foldout("Pips", true)]
    [Header("Pips - Food & Growth")]
    public bool hungryPipsAreStunned = false;
    public bool foodNeededEqualsPipsInside = false;
    public bool newFoodMechanics = false;
    public bool easierScalesMechanics = false;
    public bool scalesLikeProducts = false;
    public int pipsNeededForGrowth = 2;
    public bool foodSeparatedFromBuildings = true;
    public int foodTurns = 3;

    [Header("Gameplay - DEMO")]
    public int demoUnlockProgressionAtCounter = 0;

    public AnimationCurve cameraMoverCurve;
    public AnimationCurve zoomCurve;
    public AnimationCurve moveZoomCurve;
    public AnimationCurve zoomedInMoveCurve;
    [Header("UI - Camera - Panning")]
    public bool enablePanningButton = false;
    public bool discreteZoom;
    public bool PanOutVertical;
    public bool PanOutHorizontal;
    public bool AllowFarZoom = false;

    [Header("UI - Camera - Movement")]
    public float cameraMovementSpeed = 0.5f;
    public float panningSpeed = 200.0f;
    public float panningScreenThreshold = 0.2f;

    public float buildingInfoUIOffset = 0;
    public bool noBuildingViewerHiding = false;

    public bool ShowGrowthReminder = false;
    public bool ShowFoodReminder = false;
    public bool EnableUntrainInBuildings = false;

    public AnimationCurve messageAppearCurve = null;
    public AnimationCurve messageDisappearCurve = null;

    public SquashParams squashParams;
    [Header("UI - Curves")]
    public AnimationCurve sineCurve;

    [Header("UI - Vision")]
    public bool ShowDestinyPredictions = false;

    [Header("UI - PassTurn")]
    public bool workersPassTurnConfirmation = false;
    public bool researchPassTurnConfirmation = false;
    public bool hungerPassTurnConfirmation = false;
    public float eventStartAfterNightTime = 0.0f;

    [Header("UI - Resources")]
    public bool spendOnCommit = false;
    public bool showZeroedResources = false;
    public bool showZeroedClassPools = false;
    public bool resPoolShowAverageGain = false;
    public bool resPoolShowNextTurnGain = false;

    [Foldout("Buildings - Time", true)]
    [Header("Buildings - Time")]
    public AnimationCurve buildingStageCurve;

    [Header("Pips - Movement - Avoidance")]
    public bool PipsMayAbortMovements = false;
    public bool PipsWaitForMovementSpace = false;
    public bool PipsMoveOnViewGrid = false;
    public bool PipsMovingMinimum1Pixel = false;
    public bool PipsHoldingMultiplePixelsBeforeMoving = false;
    public bool PipsDiscretizeDirections = false;

    public float EventNatureWeight_Risk { get { return PConfig.I.EventNatureWeight_Risk.Get(); } }
    public float EventDecayDivisor { get { return PConfig.I.EventDecayDivisor.Get(); } }

    /// <summary>
    /// Fixed at 3; no inspector field backs it.
    /// </summary>
    public int NBoons { get { return 3; } }

    /// <summary>
    /// Forwards OConfig.VagueThreatValues, so this is a player option despite sitting among the
    /// gameplay constants.
    /// </summary>
    public bool VagueSelectionValues
    {
        get
        {
            return OConfig.Instance.VagueThreatValues;
        }
    }
    /// <summary>
    /// Each case assigns varValue, and a key with no case throws. A null result, for example from a
    /// missing job definition, is logged and becomes an empty string; otherwise the text is trimmed
    /// before it is returned.
    /// </summary>
    internal string GetGameVar(GameVar varKey)
    {
        string varValue;
        switch (varKey)
        {
            case GameVar.CONTINUOUS_DAYS:
                varValue = continuousEventsTurns.ToString();
                break;
            // START_EVENT_STRENGTH and POND_OUTPUT are fixed to "1" and do not read any field.
            case GameVar.START_EVENT_STRENGTH:
                varValue = 1.ToString();
                break;
            // One less than PredictionTurns; if Adjust(5) returns 5, the text is "4".
            case GameVar.PREDICTION_DAYS:
                varValue = (PredictionTurns - 1).ToString();
                break;
            case GameVar.POND_OUTPUT:
                varValue = 1.ToString();
                break;
            // Finds the starting resource whose definition name is "Wood". First throws
            // InvalidOperationException if no such entry exists, so the starting resources must
            // include it; the same holds for "Food" below.
            case GameVar.INITIAL_WOOD:
                varValue = PConfig.I.StartingResources.Get().First((pair) => pair.def.name == "Wood").number.ToString();
                break;
            case GameVar.INITIAL_FOOD:
                varValue = PConfig.I.StartingResources.Get().First((pair) => pair.def.name == "Food").number.ToString();
                break;
            case GameVar.GAME_YEARS:
                varValue = TargetEndGameYear.ToString();
                break;
            case GameVar.BASE_SCIENCE:
                varValue = ResearchPointsBase.ToString();
                break;
            // Takes the max of the first output of the "BasicDwell1" definition at index 0, so
            // that definition must exist and have at least one output.
            case GameVar.FULL_SHACK:
                varValue = Game.I.buildingsHandler.GetDefinitionByName("BasicDwell1").OutputResources(0)[0].max.ToString();
                break;
            // Guards against missing start-sequence data and an empty target list, logging and
            // falling back to "Some Pip". The first target is cast with as, so it must be a
            // Creature for OwnName to be called.
            case GameVar.TARGET_PIP_NAME:
                if (StartSequenceGeneralAnimation.StaticLatestData == null || StartSequenceGeneralAnimation.StaticLatestData.actualTargets.Count <= 0)
                {
                    Debug.LogError("Not enough targets");
                    varValue = "Some Pip";
                }
                else
                    varValue = (StartSequenceGeneralAnimation.StaticLatestData.actualTargets[0] as Creature).OwnName();
                break;
            // The job text comes through ?. on jobDefinition, so a target without a job yields
            // null, which the end of the method turns into an empty string with a logged error.
            case GameVar.TARGET_PIP_JOB:
                if (StartSequenceGeneralAnimation.StaticLatestData == null || StartSequenceGeneralAnimation.StaticLatestData.actualTargets.Count <= 0)
                {
                    Debug.LogError("Not enough targets");
                    varValue = "Some Pip";
                }
                else
                    varValue = (StartSequenceGeneralAnimation.StaticLatestData.actualTargets[0] as Pipo).jobDefinition?.GetPrettyName();
                break;
            case GameVar.PIP1:
                if (StartSequenceGeneralAnimation.StaticLatestData == null || StartSequenceGeneralAnimation.StaticLatestData.selectedCreatures.Count <= 0)
                {
                    Debug.LogError("Not enough creatures");
                    varValue = "Some Pip";
                }
                else
                    varValue = StartSequenceGeneralAnimation.StaticLatestData.selectedCreatures[0].OwnName();
                break;
            // PIP2 reads index 1, so its guard needs at least two selected creatures, whereas PIP1
            // needs only one.
            case GameVar.PIP2:
                if (StartSequenceGeneralAnimation.StaticLatestData == null || StartSequenceGeneralAnimation.StaticLatestData.selectedCreatures.Count <= 1)
                {
                    Debug.LogError("Not enough creatures");
                    varValue = "Some Pip";
                }
                else
                    varValue = StartSequenceGeneralAnimation.StaticLatestData.selectedCreatures[1].OwnName();
                break;
            // The guard checks the selected creatures, but the value itself is the static
            // UnsetJobPipoEffect.PREV_JOB_NAME.
            case GameVar.PREV_JOB:
                if (StartSequenceGeneralAnimation.StaticLatestData == null || StartSequenceGeneralAnimation.StaticLatestData.selectedCreatures.Count <= 0)
                {
                    Debug.LogError("Not enough creatures");
                    varValue = "Some Pip";
                }
                else
                    varValue = UnsetJobPipoEffect.PREV_JOB_NAME;
                break;
            case GameVar.KEY_SHIFT:
                varValue = GetKeyName(GameInput.shift);
                break;
            case GameVar.KEY_AGEPEDIA:
                varValue = GetKeyName(GameInput.optionAgepedia);
                break;
            case GameVar.KEY_CTRL:
                varValue = GetKeyName(GameInput.ctrl);
                break;
            case GameVar.KEY_ALT:
                varValue = GetKeyName(GameInput.alt);
                break;
            // The key shown depends on the active input system: the keyboard-and-mouse pan
            // binding, or the joystick pan binding otherwise. KEY_ZOOM below switches the same
            // way, between the scroll axis and the zoom-hold binding.
            case GameVar.KEY_CAMERA_PAN:
                if (StaticInput.CurrentInputSystem == InputSystem.KeyboardMouse)
                    varValue = GetKeyName(GameInput.cameraPan);
                else
                    varValue = GetKeyName(GameInput.AnalogCameraPan_Joystick);
                break;
            case GameVar.KEY_ZOOM:
                if (StaticInput.CurrentInputSystem == InputSystem.KeyboardMouse)
                    varValue = GetKeyName(GameInput.scrollAxis);
                else
                    varValue = GetKeyName(GameInput.cameraZoomHold);
                break;
            case GameVar.KEY_SIDE:
                varValue = GetKeyName(GameInput.secondaryAction);
                break;
            default:
                throw new Exception(string.Format("Var Key {0} not found!", varKey));
        }
        // Single exit check for every branch that could produce null.
        if (varValue == null)
        {
            Debug.LogError("NULL parameter, return nothing");
            return "";
        }
        return varValue.Trim();
    }

    /// <summary>
    /// Returns an empty string when the input has no binding. Otherwise it names the key bound for
    /// the current input system, so the same GameInput can give different text after the player
    /// changes devices.
    /// </summary>
    private string GetKeyName(GameInput input)
    {
        string keyName = string.Empty;
        KeyBinding binding;
        if (StaticInput.Bindings.TryGetValue(input, out binding))
            keyName = StaticInput.KeyToName(binding.GetKey(StaticInput.CurrentInputSystem));
        return keyName;
    }

    /// <summary>
    /// Chain prediction windows of base 4 or 5 turns, each passed to Adjust with adjustMinBy 2. How
    /// that argument bounds the scaled result is decided inside Adjust.
    /// </summary>
    public int ChainPredictionTurns_Risks { get { return GameSpeedHandler.II.Adjust(4, adjustMinBy: 2); } }
    public int ChainPredictionTurns_Flows { get { return GameSpeedHandler.II.Adjust(4, adjustMinBy: 2); } }
    public int ChainPredictionTurns_Flows2 { get { return GameSpeedHandler.II.Adjust(4, adjustMinBy: 2); } }
    public int ChainPredictionTurns_Weathers { get { return GameSpeedHandler.II.Adjust(5, adjustMinBy: 2); } }
    public int ChainPredictionTurns_Seasons { get { return GameSpeedHandler.II.Adjust(5, adjustMinBy: 2); } }
    /// <summary>
    /// Some next-number counts are inspector fields, and the weather ones below are fixed
    /// properties returning 2, 1 and 0.
    /// </summary>
    public int NextNumber_DoomFlow = 1;
    public int NextNumber_SnowballFlow = 1;
    public int NextNumber_Seasons = 3;
    public int NextNumber_Weathers { get { return 2; } }
    public int NextNumber_WeatherShorts { get { return 1; } }
    public int NextNumber_WeatherGood { get { return 0; } }

    public int BossStrengthMod { get { return 1; } }

    public bool SteeringWhenDestinyArrives = true;
    public bool NextEventsChosenOnlyAtArrival = true;
    [Header("Boss")]
    public bool LimitVisionToBoss = true;
    public bool unlockPointsTiedToBalance = true;
    public int unlockProgressionAtCounter = 100;
    public bool unlockPointsTiedToEvents = true;
    public int unlockPointsPerEvent = 2;
    public int unlockPointsPerLucky = 3;
    public bool AbandonedBuildingsCountForTraits = true;
    public bool UnreachableBuildingsCountForTraits = true;
    public bool bonusesAreMultipliers = true;
    public int nStartDwellings = 1;
    public int nStartWood = 1;
    public int nStartAbandoned = 5;
    public bool autoSpawnInitialDwelling = true;
    public int minParametricBonus = 1;
    public int maxParametricBonus = 3;
    public bool canPlanWithoutResources = true;
    public int MaxWorkersForWIP = 2;

    [Foldout("Gameplay - Research", true)]
    [Header("Gameplay - Research")]
    public bool ShowUpgradesOnSameSlot = true;
    public int researchUpgradeAddedTier = 2;
    public float ResearchChoiceWait = 0.2f;
    public int ResearchChoicePulses = 5;

    [Header("Pips - Animation")]
    public float meetingPipSpeakChance = 0.25f;
    public float meetingElderSpeakChance = 0.5f;
    public float workingPipSpeakChance = 0.1f;
    public int maxCreaturesSpeakingAtOnce = 4;
    public int maxCreaturesTalkingAtOnce = 4;
    public float scaleWeightForSpecialAnims = 0.5f;

    [Foldout("Day", true)]
    [Header("Gameplay - Days & Game Flow")]
    public float startingSeasonPercent = 0.5f;
    public int ManualDayOffsetForGameStart = 5;

    [Foldout("Timing", true)]
    [Header("Gameplay - Timing - Day Phases")]
    public float dayTurnTime = 0.2f;
    public float afternoonTimeThreshold = 0.5f;
    public float nightTimeThreshold = 0.5f;
    public float midnightTimeThreshold = 0.85f;
    public float dawnTime = 0.25f;

    [Foldout("Flow - End Game", true)]
    [Header("Flow - End Game")]
    public float lostGameWaitTime_Highscore = 8f;

    [Foldout("Apocalypse", true)]
    [Header("Gameplay - Apocalypse")]
    public int nApocalypseReasons = 1;

    /// <summary>
    /// Outside demo mode the first boss arrives after FirstSeasonDays; in demo mode it arrives
    /// after demoTurnsEventBoss, which defaults to 50.
    /// </summary>
    public int TurnsBeforeFirstBoss
    {
        get
        {
            if (!demoEnabled)
                return FirstSeasonDays;
            return demoTurnsEventBoss;

        }
    }
    /// <summary>
    /// Zero when delayAppearanceOfEvents is off, so events can begin on the first turn.
    /// </summary>
    public int TurnsBeforeEventsStart
    {
        get
        {
            if (!delayAppearanceOfEvents)
                return 0;
            return turnsBeforeEventsStart;
        }
    }
    /// <summary>
    /// A tutorial on screen supplies its own count. Otherwise the result is TurnsBeforeEventsStart
    /// minus PredictionTurns, which equals TurnsBeforeApocalypseVision when the delay is on, and is
    /// 0 minus PredictionTurns, a negative number, when the delay is off.
    /// </summary>
    public int TurnsBeforePredictionsStart
    {
        get
        {
            if (Game.I.tutorialController.IsCurrentlyShowing())
            {
                return Game.I.tutorialController.turnsBeforePredictionsStart;
            }
            return TurnsBeforeEventsStart - PredictionTurns;
        }
    }
    /// <summary>
    /// Zero in the tutorial scene; otherwise it matches TurnsBeforeApocalypseVision.
    /// </summary>
    public int turnsBeforeVisionsStart { get { if (Config.IN_TUTORIAL_SCENE) return 0; return TurnsBeforeApocalypseVision; } }
    /// <summary>
    /// Static, so these read the game-speed handler without an instance. predictionTurns,
    /// PredictionTurns and DangerMultiplier all return the same Adjust(5) value.
    /// </summary>
    public static int predictionTurns { get { return GameSpeedHandler.II.Adjust(5); } }
    public static int PredictionTurns { get { return predictionTurns; } }
    public static int OmenPredictionTurns { get { return GameSpeedHandler.II.Adjust(6); } }
    /// <summary>
    /// When the current elder is Santa, the window is a fixed 5 that skips Adjust; every other
    /// elder gets Adjust(8).
    /// </summary>
    public static int BossPredictionTurns { get { if (Game.ElderH.IsCurrent(ElderID.Santa)) return 5; return GameSpeedHandler.II.Adjust(8); } }
    public static int DangerMultiplier { get { return PredictionTurns; } }
    /// <summary>
    /// 3 or 4, depending on VersionChecker.HasEventRefactorVersion.
    /// </summary>
    public int ThreatDiffMultiplier
    {
        get
        {
            if (!VersionChecker.HasEventRefactorVersion)
                return 3;
            return 4;
        }
    }
    public int EventThreatCurveTurnsOffset
    {
        get
        {
            return PConfig.I.EventThreatCurveTurnsOffset.Get();
        }
    }
    public int ResearchPointsBase
    {
        get
        {
            return PConfig.I.ResearchPointsBase.Get();
        }
    }
    public float ResearchPointsIncrease
    {
        get
        {
            return PConfig.I.ResearchPointsIncrease.Get();
        }
    }

    /// <summary>
    /// Starts from ActualTurns of the second period in the season sequence, and demo mode subtracts
    /// demoReducedTurnsPerSeason: 60 turns become 48 with the default 12. When START_GAME_SPEEDUP
    /// is set, the result is replaced by Adjust(45, 1, 0), which also discards the demo reduction.
    /// </summary>
    public int FirstSeasonDays
    {
        get
        {
            int days = MonoSingleton<YearController>.I.SeasonSequence.Periods[1].ActualTurns;
            if (demoEnabled)
                days -= demoReducedTurnsPerSeason;
            if (EventController.START_GAME_SPEEDUP)
            {
                days = GameSpeedHandler.II.Adjust(3 * 15, 1, 0);
            }
            return days;
        }
    }
    /// <summary>
    /// Both branches compute the floor of FirstSeasonDays times startingSeasonPercent, so demo mode
    /// does not change it. For example, 48 times 0.5 gives 24, and 49 times 0.5 also gives 24.
    /// </summary>
    public int FirstSeasonDayOffset
    {
        get
        {
            if (demoEnabled)
                return Mathf.FloorToInt(FirstSeasonDays * startingSeasonPercent);
            return Mathf.FloorToInt(FirstSeasonDays * startingSeasonPercent);
        }
    }
    /// <summary>
    /// Demo games start with no day offset; other games use ManualDayOffsetForGameStart, which
    /// defaults to 5.
    /// </summary>
    public int DayOffsetForGameStart
    {
        get
        {
            if (demoEnabled)
                return 0;
            return ManualDayOffsetForGameStart;
        }
    }
    /// <summary>
    /// A third of the first season minus the bootstrap turns. With 60 first-season days and
    /// Adjust(5) returning 5, this is 20 minus 5, or 15. A short first season can drive it to zero
    /// or below.
    /// </summary>
    public int TurnsBeforeApocalypseVision
    {
        get
        {
            return DaysBetweenFirstDestinyEvents - TurnsOfFirstBootstrapAfterProphecy;
        }
    }
    public int TurnsOfFirstBootstrapAfterProphecy
    {
        get
        {
            return GameSpeedHandler.II.Adjust(5);
        }
    }
    /// <summary>
    /// Integer division truncates, so 50 days gives 16 and not 16.67.
    /// </summary>
    public int DaysBetweenFirstDestinyEvents
    {
        get
        {
            return FirstSeasonDays / 3;
        }
    }
    /// <summary>
    /// Twice the destiny spacing; with 60 first-season days this is 40.
    /// </summary>
    public int DestinyStartOffset
    {
        get
        {
            return DaysBetweenFirstDestinyEvents * 2;
        }
    }
    public int TargetEndGameYear
    {
        get
        {
            return MonoSingleton<YearController>.I.SeasonSequence.TotalYears();
        }
    }
    /// <summary>
    /// The season sequence total with false passed to TotalTurns. The _BeforeApocalypse variant
    /// subtracts the apocalypse duration from this, and the _Unclamped variant calls TotalTurns
    /// with true before subtracting.
    /// </summary>
    public int TargetEndGameDays
    {
        get
        {
            return MonoSingleton<YearController>.I.SeasonSequence.TotalTurns(false);
        }
    }
    public int TargetEndGameDays_BeforeApocalypse
    {
        get
        {
            return TargetEndGameDays - MonoSingleton<YearController>.I.ApocalypseDuration;
        }
    }
    public int TargetEndGameDays_Unclamped
    {
        get
        {
            return MonoSingleton<YearController>.I.SeasonSequence.TotalTurns(true) - MonoSingleton<YearController>.I.ApocalypseDuration;
        }
    }

    // gameplay
    public int TurnApocalypseForcefullyStarts
    {
        get
        {
            return MonoSingleton<YearController>.I.DayApocalypseStarts;
        }
    }
    /// <summary>
    /// Alias of TargetEndGameDays_BeforeApocalypse.
    /// </summary>
    public int TurnNormalGameEnds
    {
        get
        {
            return TargetEndGameDays_BeforeApocalypse;
        }
    }
    public bool bootstrapAtApocalypse { get { return false; } }

    // DEMO
    public int demoMaxResearchTier = 4;
    public int demoMaxUnlockMechanic = 8;

    public int demoReducedTurnsPerSeason = 12;
    public int demoMaxThreat = 5;
    public int demoTurnsEventRisk = 30;
    public int demoTurnsEventSeason = 40;
    public int demoTurnsEventBoss = 50;
    /// <summary>
    /// Demo end and the demo boss turn share one field, so changing demoTurnsEventBoss moves both.
    /// </summary>
    public int targetEndDemoDays { get { return demoTurnsEventBoss; } }

    /// <summary>
    /// The TConfig fast-pass flag picks between the two fastest creature speeds:
    /// creatureFlashRunningSpeed (640 by default) when off, and creatureInstantRunningSpeed (6400)
    /// when on.
    /// </summary>
    public int UltraFastRunSpeed
    {
        get
        {
            if (!TConfig.I.FastPassTurn_RunSpeed)
                return creatureFlashRunningSpeed;
            return creatureInstantRunningSpeed;
        }
    }
    /// <summary>
    /// True when the player has opted in, or unconditionally in an experimental build, whatever the
    /// option says.
    /// </summary>
    public bool sendAnalytics { get { return OConfig.Instance.analyticsOptedIn || VersionChecker.EXPERIMENTAL; } }

    [Foldout("UI", true)]
    [Header("UI - Camera")]
    public bool pixelPerfectCamera = true;
    public float doubleWidthModifier = 1;
    public float doubleHeightModifier = 1;
    public float worldScaleOverThreshold = 2;
    public float canvasScaleOverThreshold = 1.5f;

    [Header("UI - Camera - Zoom")]
    public float zoomCameraAutomaticPeriod = 0.5f;
    public float zoomCameraManualPeriod = 0.25f;
    public float zoomMovementPeriod = 0.25f;
    public float zoomedInMovementPeriod = 0.25f;
    public int zoomRatio = 2;
    public int discreteZoomPhases = 1;
    public bool allowZoomAndPan = true;
    public bool zoomAtCursor = true;
    public bool panningAtEdges = true;
    public int cameraZoomedLimitX = 6;
    public int cameraZoomedLimitY = 5;

    [Header("UI - Mouse")]
    public float mouseMovementThreshold = 1f;
    public float autoHidingAppearDelay = 0.1f;
    public float autoHidingDisappearDelay = 0.8f;

    [Header("UI - Buildings feedback")]
    public bool showProductionsOnlyWhenHovering = true;
    public bool ShowImportantActionReminder = true;
    public bool ShowAutoDeactivationReminder = true;
    public bool ShowTrainingReminder = true;

    [Header("UI - Floats")]
    public float manyFloatsSpawnDelay_default = 0.15f;
    public float manyFloatsSpawnDelay_attackScales = 0.15f;
    public float floatTravelSpeed_PlayTurn = 1.0f;
    public float floatTravelSpeed_StartTurn = 1.0f;
    /// <summary>
    /// Default is Elder.
    /// </summary>
    public enum VoidScalePopChoice { EventGUI, Random, Elder, Prediction, None }
    public VoidScalePopChoice voidScalePopChoice = VoidScalePopChoice.Elder;

    [Header("UI - Time")]
    public float uiColorPeriod = 0.25f;
    public float tremblePeriod = 1.0f;
    public float trembleWavePeriod = 0.1f;
    public float floatPopPulsePeriod = 0.75f;

    [Header("UI - Menus")]
    public float hidingMenuAppearPeriod = 0.25f;
    public float messagePanelAppearPeriod = 0.5f;
    public float VisionStartTime = 2f;
    public bool doStopTimeDuringEvent = true;

    [Header("UI - Intro")]
    public float introCameraSpeed = 0.25f;
    public float introFromSeaToLogoDelay = 1.0f;
    public string DefaultElderName = "Matus";

    [Header("UI - Misc")]
    public float musicTrackMessagePeriod = 5f;
    public float temporaryCursorPeriod = 0.5f;

    [Header("UI - Text Animation")]
    public float AnimatedTextStartDelay = 0.2f;
    public float CommaCharSpeed = 0.1f;
    public float PunctuationCharSpeed = 0.1f;
    public float SeparatorCharSpeed = 0.6f;

    [Foldout("Cutscenes", true)]
    [Header("Cutscenes")]
    public bool showIntroCutscene = true;
    public bool showApocalypticVisionCutscene = true;
    public bool showPreMinibossCutscene = true;
    public bool showLosingGameCutscene = true;
    public bool showApocalypseIncomingCutscene = true;
    public bool showWinningGameCutscene = true;
    public bool UsedForcedNarrativePath = true;

    public float upDownPopUpSpeed = 0.5f;
    public float productionArrowSpeed = 1.0f;
    public float inOutProdWaitPopPeriod = 1f;

    [Foldout("Pips - Movement", true)]
    [Header("Pips - Movement")]
    public int creatureWalkingSpeed = 8;
    public int creatureRunningSpeed = 32;
    public int creatureFastRunningSpeed = 96;
    /// <summary>
    /// The flash and instant speeds are the two values UltraFastRunSpeed chooses between.
    /// </summary>
    public int creatureFlashRunningSpeed = 640;
    public int creatureInstantRunningSpeed = 6400;
    public float pickablePositionRandomFactor = 1f;
    public int PipsAroundRadius = 20;
    public bool PipsAvoidEachOther = true;
    public float Minim1PixelMovementThreshold = 0.001f;
    public float HoldingPixelMovementThreshold = 0.001f;
    public int nDirectionsForDiscretization = 8;
    public int avoidCreatureIntersectionThreshold = 16;
    public float avoidCreatureIntersectionDot = 0.95f;
    public float movingTogetherIntersectionDot = 0.95f;
    public float intersectionAvoidanceAngle = 45;

    [Header("Pips - Work")]
    public int workDuration = 5;

    [Foldout("Animations - Time", true)]
    [Header("Animations - Time")]
    public int basicAnimationFps = 4;
    public int fastAnimationFps = 8;
    public int fastestAnimationFps = 8;

    [Header("Pips - Timing")]
    public float pipPostMarkedAnimationWait = 1;
    [Space(20)]
    [Foldout("Audio", true)]
    [Header("Audio - SFX")]
    public float floatPopPitchVariance = 0.1f;

    public bool sfxVoicesEnabled = false;
    public float maxSfxVolume = 1f;
    public float sfxFadeTime = 2.5f;
    [Header("Audio - Music")]
    public float maxMusicVolume = 1f;
    public int maxMusicLevelShown = 10;

    [Foldout("Misc", true)]
    [Header("Media")]
    public bool autoRecordGifAtPassTurn = true;

    [Header("Stats")]
    public bool autoSendStatsAtEnd = true;
    public bool logStatistics = false;

    public Vector2 resStackPos;
    public Vector2 resStackPosDelta;
    public Vector2 midFrontPosition;
    public Vector2 midFrontSlotDelta;
    public Vector2[] wipWorkOffsets;
    [Foldout("Offsets", true)]
    [Header("Building Offsets")]
    public Vector2 wipFrontPosition = new Vector2(12, -16);
    public Vector2 wipFrontSlotDelta = new Vector2(12, 0);
    public Vector2 waitFrontPosition = new Vector2(12, -12);
    public Vector2 waitFrontSlotDelta = new Vector2(12, 0);

    [Foldout("Builds", true)]
    [Header("Builds")]
    public bool buildOsx = true;
    public bool buildLinux = true;
    public bool buildWin64 = true;
    public bool buildWin64NoSteam = true;
    public bool buildWin64Demo = true;
    public bool buildOsxDemo = true;
    public bool buildLinuxDemo = true;

    /// <summary>
    /// Both reset methods change only enableSteam, which IsSteamEnabled reads, so outside the
    /// editor they decide whether Steam is reported as enabled.
    /// </summary>
    public void ResetForBuild()
    {
        enableSteam = true;
    }

    public void ResetForNoSteam()
    {
        enableSteam = false;
    }
}
