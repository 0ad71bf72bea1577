/*
 * Sets up the game scene and runs its turn loop. A static preload coroutine reads definition data
 * once. Awake then wires the scene managers in dependency order and records the resettable ones in
 * a clear list, and PostAwakeCO finishes the slower setup. Starting a game runs an off-screen
 * load-or-generate phase and then an on-screen intro. After that, each turn moves gamePhase from
 * STARTING_DAY through gathering and automatic spending to PLAY_TIME, and back through END_TURN
 * when the player passes. Win and loss are checked at gathering and lead into an end-game
 * coroutine that records mastery, keeps or deletes the save and returns to the slot screen; saving
 * writes the game, stats and profile files to the profile's slot.
 */
using System;
using Cat.Localization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Age;
using Age.Exploration;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Debug = Cat.Debug;


/// <summary>
/// This is the main class of TribeCode.
/// This class will initialize all other managers (eg. PipsHandler to manage Pipos etc)
/// </summary>
public class Game : MonoBehaviour
{
    // ============== SERIALIZED ============================================================================
    public bool bool1;//test var for collider 2d toglable check
    public bool bool2;

    /// <summary>
    /// When set, ActualAwake stops right after activating gameObjectsToAwake, so no manager below
    /// is initialised, no save system is created and startGameController is never prepared.
    /// </summary>
    [SerializeField] public bool TEST_SCENE;

    [Header("Sub Managers")]
    [SerializeField] public GameObject[] gameObjectsToAwake;
    [SerializeField] public Camera MainCamera;
    [SerializeField] public GameObject guiMain;
    /// <summary>
    /// Overwritten in ActualAwake with CRandom.I and reseeded on every ClearGame that is not
    /// clearOnly, so an inspector value here has no lasting effect.
    /// </summary>
    public CRandom cRandom;
    /// <summary>
    /// Replaced by a new instance in ActualAwake and registered as the first clearable, so it is
    /// the first thing ClearGame clears.
    /// </summary>
    public PlayerGameDetails playerGameDetails;
    /// <summary>
    /// Fetched or added on this GameObject in ActualAwake and initialised only after
    /// eventController, which it receives.
    /// </summary>
    public PassTurnController passTurnController;
    public EventController eventController;
    public ResearchRandomizer researchRandomizer;
    /// <summary>
    /// Assigned in GatherReferences from the grid's GameObject, then initialised with the grid;
    /// walkableGrid depends on it.
    /// </summary>
    public MapController mapController;
    /// <summary>
    /// Added as a new component on this GameObject during ActualAwake, after grid and mapController
    /// are ready.
    /// </summary>
    public WalkableGrid walkableGrid;
    /// <summary>
    /// Found in the scene by type during ActualAwake; dayColorHandler is initialised from it, so
    /// the lookup order matters.
    /// </summary>
    public DayNightCycle dayNightCycle;
    public DayColorHandler dayColorHandler;
    public CreaturesHandler creaturesHandler;
    public PipsHandler pipsHandler;
    public ResourcesHandler resourcesHandler;
    public BuildingsHandler buildingsHandler;
    public ResearchHandler researchHandler;
    /// <summary>
    /// Created as a plain object in ActualAwake and given ActionsUi plus an
    /// ActionsNextTurnAnimation that is added to this GameObject.
    /// </summary>
    public ActionsHandler actionsHandler;
    public StatisticsHandler statisticsHandler;
    /// <summary>
    /// Created as a plain object in ActualAwake; WinGame, EndGameCO and the A debug key trigger or
    /// check achievements through it.
    /// </summary>
    public AchievementsHandler achievementsHandler;
    /// <summary>
    /// Created as a plain object in ActualAwake; StartGame_OffScreenPhase checks first-game unlocks
    /// and CheckEnd unlocks a mechanic through it.
    /// </summary>
    public UnlocksHandler unlocksHandler;
    public HighscoreHandler highScoreHandler;
    /// <summary>
    /// Added as a component on this GameObject during ActualAwake and registered in clearables.
    /// </summary>
    public PlayTimeHandler playTimeHandler;

    public BuildingPlacementHandler BuildingPlacementHandler;
    public SimplerBuildingViewer buildingViewer;
    /// <summary>
    /// Looked up in the scene by type in PostAwakeCO, not in ActualAwake, so it is unset until the
    /// post-awake step reaches it.
    /// </summary>
    public BuildingViewerInfo buildingInfo;
    public ExchangeSelectionUI exchangeListUI;
    public ScalesHandler scalesHandler;

    public DaysMenuHandler daysMenuHandler;

    public FontMaterialHelper fontHelper;

    public MaterialHelper materialHelper;

    /// <summary>
    /// Taken from guiMain's children, including inactive ones, in ActualAwake; PostAwakeCO
    /// initialises its generator and then the message itself.
    /// </summary>
    public OptionsMessage optionsMessage;
    public CameraZoomer cameraZoomer;
    public TutorialController tutorialController;
    public CameraResizer cameraResizer;
    public Shaker cameraShaker;
    public ResearchTree researchTree;
    public Elder elder;
    public MobileFixer mobileFixer;
    public NamesHandler namesHandler;
    public TraitsHandler traitsHandler;
    public FloatingPopUpControllerManager floatingManager;
    public GeneralPopUpSpawner generalPopUpSpawner;
    public SpecialCreatureActionLibrary specialCreatureActionLibrary;
    public CustomEventAnimationsHandler CustomEventAnimationsHandler;
    public BugReportHandler bugReportHandler;
    public ElderDefinitionHandler elderDefinitionHandler;
    public MediaHandler mediaHandler;
    public SocialHandler socialHandler;
    public MoveLibrary moveLibrary;
    public SpecialStatesHandler specialStatesHandler;
    public SyncAnimationsHandler SyncAnimationsHandler;
    public UIExtraDetails extraDetails;
    public UIThreatValues uiThreatValues;
    public WindHandler WindHandler;
    public ExplorationHandler ExplorationHandler;
    public GameCutscenesHandler GameCutscenesHandler;
    public ExpansionController expansionController;
    public GodsController godsController;
    public ScreenFlashGui screenFlashGui;

    public ActionsUI ActionsUi;
    public ActionsUI ActionsUi_Left;

    public CreaturesResourcesHandler CreaturesResourcesHandler;
    public CursorGui cursorGui;
    /// <summary>
    /// Found in the scene by type in ActualAwake and initialised after eventController, which it
    /// receives.
    /// </summary>
    public YearController yearController;

    // ============================================================================

    public DaysGui daysGui;
    public ConfirmNextTurnPanel confirmNextTurnPanel;

    public ArrivedEventUI    eventGui;
    /// <summary>
    /// Found by type in ActualAwake before eventController is initialised, because the event
    /// controller receives it.
    /// </summary>
    public UIPredictionsList uiPredictionList;
    public PredictionBattleHandler PredictionBattleHandler;

    public ResourcesPoolGui resourcesPoolGui;
    public MessageStack     messageStack;
    public PauseMenu        pauseMenu;

    public ResearchBarGUI researchBarGUI;

    public HidingMenuHandler midBottomUIArea; // group gamelog + research + build
    /// <summary>
    /// Manual control is switched off for good in ActualAwake, but it still hides and shows with
    /// the other in-game menus.
    /// </summary>
    public HidingMenuHandler exchangesListAreaUI;
    public HidingMenuHandler unlockBarAreaUI;

    public EndGameUnlockMenu endGameUnlockMenu;
    public ExplorationPanelUI ExplorationPanelUI;
    public ExplorationResultPanelUI ExplorationResultPanelUI;
    public EventsTreeMenu EventsTreeMenu;
    public BoonsRecapMenu BoonsRecapMenu;
    public UnlocksMenu UnlocksMenu;

    /// <summary>
    /// Created in InitSaveSystem (or its coroutine form); load, save, clear and delete of the game
    /// state all go through it.
    /// </summary>
    public SaveGameData SaveGameData;
    public PlayerProfileData PlayerProfileData;
    public LocalDataManager LocalDataManager;
    /// <summary>
    /// The four per-slot save systems are created without a slot in InitSaveSystem; TryToSaveGame
    /// forces game, options and stats onto saveSystemProfile's slot before each save.
    /// </summary>
    public ISaveSystem saveSystemGame;
    public ISaveSystem saveSystemOptions;
    public ISaveSystem saveSystemStats;
    public ISaveSystem saveSystemProfile;
    /// <summary>
    /// Holds per-machine data and is the first file loaded; a failed load of it is treated as the
    /// first run on this machine.
    /// </summary>
    public ISaveSystem saveSystemLocal;
    /// <summary>
    /// Found in the scene by type, bound to scalesHandler before its own Initialise, and kept
    /// visible in several night and end-turn hiding paths.
    /// </summary>
    public UIScalesHandler scalesHandlerGUI;
    public DayTimeAnimation dayTimeAnimation;
    public VariousWarningsHandler variousWarningsHandler;
    public HidingMenuHandler commonButtonsMenu;
    public RecapButtonsMenu recapButtonsMenu;
    public GameLogGUI gameLogGUI;
    public InterfaceRepositioner interfaceRepositioner;
    public ArrowsHandler arrowsHandler;
    public Tooltip toolTipPopUp;
    public SpritesHandler spritesHandler;
    public SpecialFXHandler specialFXHandler;
    public VisualItemsHandler itemsHandler;
    public ChoiceMessage choiceMessage;
    public AugurMessage augurMessage;
    public CreatureSelectionUI creatureSelectionUI;
    public StartGameController startGameController;
    /// <summary>
    /// Taken from the children of WorldTransform at the end of ActualAwake; ClearGame calls
    /// ResetGameState on it, so it must exist under the world object.
    /// </summary>
    public SideMistsController SideMistsController;
    public RaceDefinition BasicRace;

    public static Game _instance;
    /// <summary>
    /// Filled in ActualAwake; Ready reports whether it has been set.
    /// </summary>
    public static Ref<Game> IRef;
    /// <summary>
    /// Set to worldReposition's transform in ActualAwake; WorldPos reads its position each time.
    /// </summary>
    public Transform WorldTransform;
    public Vector3 WorldPosForSaving;

    /// <summary>
    /// Phase callbacks fired with EventExtensions.Trigger: onStartNewDay in StartNewDay,
    /// onStartPhaseGathering, onStartPhaseAutomaticSpending, onStartPhasePreDay,
    /// onStartPhaseEndTurn, onStartPhaseMorning, onStartAfternoon and onStartNight in the matching
    /// phase methods, and onResetApocalypse in ClearGame.
    /// </summary>
    public Action onStartNewDay;
    public Action onStartPhaseGathering;
    public Action onStartPhaseAutomaticSpending;
    public Action onStartPhasePreDay;
    public Action onStartPhaseEndTurn;
    public Action onStartPhaseMorning;
    public Action onStartAfternoon;
    public Action onStartNight;
    public Action onResetApocalypse;
    public Action onStartApocalypse;
    /// <summary>
    /// onFinishedLoading fires only when the off-screen phase loaded from data;
    /// onFinishedOffscreenPhase fires at the end of every off-screen phase.
    /// </summary>
    public Action onFinishedLoading;
    public Action onFinishedOffscreenPhase;
    public Action onBossOn;
    public Action onBossOff;

    /// <summary>
    /// True from the off-screen phase of a generated game until the first EndTurn;
    /// WeJustStartedNewGame also needs HasJustLoadedData to be false.
    /// </summary>
    private bool _justStartedNewGame;
    /// <summary>
    /// Cleared at the start of the off-screen phase, set only through SetJustLoaded, and cleared
    /// again at the end of StartNewDay; a loaded game keeps it true until its first new day.
    /// </summary>
    public bool _justLoadedData;
    /// <summary>
    /// Set true in ActualAwake; PausedFinal also counts Pause.On.
    /// </summary>
    public bool paused;
    /// <summary>
    /// Drives the turn state machine: every Start* phase method writes it, and the IsPlayTime,
    /// IsPass* and GameIsStarted checks read it.
    /// </summary>
    public GamePhase gamePhase;
    public DayTime dayTime;
    /// <summary>
    /// Static guard for PreAwakeCO; it persists across new Game instances for as long as the
    /// process runs.
    /// </summary>
    private static bool preAwakeCalled;
    public ExperimentalHandler ExperimentalHandler;
    /// <summary>
    /// Set true only as the last step of PostAwakeCO, or at once when LOAD_ASYNCH_AWAKE is false.
    /// </summary>
    public bool FinishedPostAwake;
    /// <summary>
    /// Both flags are raised at the start of ClearGame and StartGame_OffScreenPhase and lowered
    /// when those finish; IsCurrentlyLoading is false during a new-game clear.
    /// </summary>
    public bool IsGeneratingGame;
    public bool IsCurrentlyLoading;
    /// <summary>
    /// Raised only while GratitiousEndGame ruins buildings and kills creatures. The separate
    /// quitting flag is set by QuitGame just before the application quits.
    /// </summary>
    public bool IsQuitting;
    public bool quitting;
    /// <summary>
    /// Set when loading the history throws during the off-screen phase; an error report is then
    /// sent before the game continues.
    /// </summary>
    public bool hadLoadBug;
    /// <summary>
    /// Keeps the info UI pre-generation to one run per Game instance, however many games are
    /// started.
    /// </summary>
    private bool hasPreloaded;
    /// <summary>
    /// True only while the no-reroll boon is being rolled during the intro.
    /// </summary>
    public bool isRollingRerollBonus;
    /// <summary>
    /// True during the forced first dwelling placement; while set, ActionGoToNextDay and
    /// TryToSaveAtQuit return at once.
    /// </summary>
    public bool isPerformingFirstPlacement;
    public NextTurnWarningUI NextTurnWarningUI;
    /// <summary>
    /// Makes a pass-turn warning a one-time prompt: the first press with idle workers or hungry
    /// pips only warns, and the next press goes through.
    /// </summary>
    private bool alreadyTriedOnce;
    /// <summary>
    /// True only while TryToSaveGame or TryToSaveGameCO runs, and only when the save was requested
    /// as a turn-start save.
    /// </summary>
    public bool savingAtStartTurn;
    /// <summary>
    /// Shown for the whole of TryToSaveGameCO and hidden on both its success and failure exits.
    /// </summary>
    public GameObject SmallLoadingGO;
    private bool shownNewsAutomatically;

    public float multiplier1 = 1f;
    public float multiplier2 = 1f;

    /// <summary>
    /// ClearGame clears these in the order ActualAwake and PostAwakeCO added them, so the order of
    /// additions is the clear order.
    /// </summary>
    private List<IClearable> clearables = new List<IClearable>();
    /// <summary>
    /// Menus that hide and show with the front menus; ShowFrontMenus and ShowFrontMenusAfterNight
    /// only hint those that report IsEnabled.
    /// </summary>
    private List<HidingMenuHandler> ingameHidingMenus = new List<HidingMenuHandler>();
    /// <summary>
    /// Shown by ShowFrontMenus and hidden by HideAlwaysActiveMenus in ClearGame; they are not
    /// touched by the in-game hiding paths.
    /// </summary>
    private List<HidingMenuHandler> alwaysActiveMenus = new List<HidingMenuHandler>();
    /// <summary>
    /// Replaced by a fresh object in ClearGame; it carries gameEnded, gameWon, postEndGame and the
    /// saved camera view centre.
    /// </summary>
    public GameControllerSaveData saveData = new GameControllerSaveData();
    private GameResult gameResult = new GameResult();

    /// <summary>
    /// When true, the first forced placement zooms the camera out before the dwelling is placed.
    /// </summary>
    public static bool FIRST_PLACEMENT_ZOOMOUT = false;
    private static bool VERBOSE = false;
    public static bool PRE_AWAKE_ENABLED = true;
    /// <summary>
    /// When true, statistics, highscores and PrepareStartOfTheGame move from ActualAwake to the end
    /// of PostAwakeCO; when false, PostAwakeCO only sets FinishedPostAwake.
    /// </summary>
    public static bool LOAD_ASYNCH_AWAKE = true;
    /// <summary>
    /// Last value set through SetDebugTimeScale, kept next to Time.timeScale.
    /// </summary>
    public static float debugTimeScale = 1f;
    /// <summary>
    /// When true, InitialisePostLoad waits a frame and pauses the editor after each of its marked
    /// steps.
    /// </summary>
    public static bool TEST_STEPS = false;
    /// <summary>
    /// Passed as the cloud flag when the options file of a slot is initialised for deletion.
    /// </summary>
    public static bool SETTINGS_ON_CLOUD = true;

    // ============== IN CODE ============================================================================
    public AudioController audioController { get { return AudioController.I; } }
    /// <summary>
    /// Each of these properties reads the named type's static instance on every access and caches
    /// nothing, so they follow whatever instance is current.
    /// </summary>
    public MusicController musicController { get { return MusicController.I; } }
    public Grid grid { get { return Grid.I; } }

    public UIDynamicDefsAssigned dynInfo { get { return UIDynamicDefsAssigned.I; } }
    public CustomInfoPanel customInfoPanel { get { return CustomInfoPanel.I; } }
    public RadialBuildingActionMenu buildingActionMenu { get { return RadialBuildingActionMenu.I; } }
    public CameraIntroController cameraIntroController { get { return CameraIntroController.I; } }
    /// <summary>
    /// Reads InstructionsHandler.II, while PostAwakeCO registers InstructionsHandler.I for
    /// clearing.
    /// </summary>
    public InstructionsHandler instructionsHandler { get { return InstructionsHandler.II; } }
    public WorldReposition worldReposition { get { return WorldReposition.I; } }
    public Eventopedia eventopedia { get { return Eventopedia.I; } }
    public CustomAreaPanel customAreaPanel { get { return CustomAreaPanel.I; } }
    public ResearchChoiceMessage researchChoiceMessage { get { return ResearchChoiceMessage.I; } }
    public SkyScreen skyScreen { get { return SkyScreen.I; } }
    public DifficultyHandler difficultyHandler { get { return DifficultyHandler.I; } }
    public GameSpeedHandler gameSpeedHandler { get { return GameSpeedHandler.I; } }
    public bool IsCurrent(ElderID elderID) { return elderDefinitionHandler.IsCurrent(elderID); }
    public WorldPropsHandler WorldPropsHandler { get { return WorldPropsHandler.I; } }
    public ScalePropsHandler ScalePropsHandler { get { return ScalePropsHandler.I; } }
    public GameElementsInfosController gameElementsInfosController { get { return GameElementsInfosController.I; } }
    public UnlockMessage unlockMessage { get { return UnlockMessage.I; } }

    public SeaCreator   seaCreator { get { return SeaCreator.I; } }

    public ConfirmationMessage confirmationMessage { get { return ConfirmationMessage.I; } }
    public LoadingMessage loadingMessage { get { return LoadingMessage.I; } }
    public static Game I { get { return _instance; } }

    public ISaveData SaveData { get { return saveData; } }

    /// <summary>
    /// Static, so it survives the Game instance; ClearGame resets it to TConfig.I.StartDay and
    /// SetDay writes it.
    /// </summary>
    public static int CurrentDay { get; set; }

    /// <summary>
    /// Example: with DayOffsetForGameStart 1, day 1 is turn 0 and day 4 is turn 3; FirstTurnPassed
    /// is true from turn 1.
    /// </summary>
    public static int CurrentTurn => CurrentDay - GConfig.I.DayOffsetForGameStart;

    public Vector3 WorldPos { get { return WorldTransform.position; } }

    //==========================================================================================================
    // PRECACHING
    //==========================================================================================================

    /// <summary>
    /// This is called way before the actual Awake, in particular before FindObjectOfType calls!!!
    /// </summary>
    /// <returns></returns>
    public static IEnumerator PreAwakeCO()
    {
        // A second call, including one after a scene reload creates a new Game, ends at once
        // without loading anything.
        if (preAwakeCalled)
        {
            yield break;
        }
        preAwakeCalled = true;

        // 1: stateless defhandlers
        yield return ElderDefinitionHandler.InitialiseCO();
        yield return LabelsHandler.InitialiseCO();
        yield return MechanicsHandler.InitialiseCO();
        // 1.5 data for initial egg positioning
        yield return MapController.LoadDataCO();
        // 2: stateful defhandlers
        yield return ResourcesHandler.LoadDataCO();
        // Each load is awaited before the next starts, so a later handler can rely on the earlier
        // data being in memory.
        yield return SpecialStatesHandler.LoadDataCO();
        yield return CreaturesHandler.LoadDataCO();
        yield return EventController.LoadDataCO();
        yield return BuildingsHandler.LoadDataCO();
        yield return ScalesHandler.LoadDataCO();
        yield return PipsHandler.LoadDataCO();
    }

    //==========================================================================================================
    // AWAKE
    //==========================================================================================================

    private void Awake()
    {
        _instance = this;
        ActualAwake();
    }

    // this is with the intent of being able to Redo the awake
    public void ActualAwake()
    {
        // Managers are initialised in dependency order: each one only after the objects passed
        // into its Initialise. Each resettable manager is appended to clearables at the same
        // point, and the StopWatchHelper pairs only time the sections.
        Debug.LogError("START GAME AWAKE");
        // Enable analytics
        AnalyticsHelper.I.SetupAnalytics();

        // Remove any previously setup time setting 
        Time.timeScale = 1;

        // Must come before the manager steps because mapController is later passed into
        // walkableGrid and initialised with the grid.
        GatherReferences();

        // Setting nullref
        StaticInput.Initialise();

        /* PAUSED */
        paused = true;
        /* *** */

        /* PRE SETUP */
        _justStartedNewGame = false;
        // Starting in INTRO keeps IsPlayTime, CanAct and GameIsStarted false until a game reaches
        // PREPARATION or PLAY_TIME.
        gamePhase = GamePhase.INTRO;
        /* *** */

        _instance = this;
        // From here Game.Ready reports true.
        IRef.Set(_instance);

        Application.targetFrameRate = OConfig.Instance.targetFramerate;

        StopWatchHelper.StartWatch("GameController Awake");
        StopWatchHelper.StartWatch("GameController - phase 1");

        // For each of my submanagers, I am fetching them from the scene
        // Then initialising it

        StopWatchHelper.StartWatch("T1");
        // Runs before the TEST_SCENE check, so a test scene still gets its objects activated.
        ListUtilities.ForEach(gameObjectsToAwake, x => x.SetActive(true));

        if (TEST_SCENE)
        {
            return;
        }

        StopWatchHelper.StartWatch("Init ConfigRuntimeContainer");
        // FindObjectOfType only sees active objects, so an active ConfigRuntimeContainer must be
        // in the scene by now.
        FindObjectOfType<ConfigRuntimeContainer>().RefreshValues();
        StopWatchHelper.StopWatch("Init ConfigRuntimeContainer");

        cRandom = CRandom.I;
        // First seeded with the default call; ClearGame reseeds for each game, from the tutorial
        // seed, a fixed debug seed or the default.
        cRandom.Initialize();

        StopWatchHelper.StartWatch("Init bugReportHandler");
        bugReportHandler.Initialise();
        StopWatchHelper.StopWatch("Init bugReportHandler");


        WorldTransform = worldReposition.transform;

        StopWatchHelper.StartWatch("Init PlatformManager");
        FindObjectOfType<PlatformManager>().Initialise();
        StopWatchHelper.StopWatch("Init PlatformManager");


        StopWatchHelper.StartWatch("Init playerGameDetails");
        playerGameDetails = new PlayerGameDetails();
        playerGameDetails.Initialise();
        clearables.Add(playerGameDetails);
        StopWatchHelper.StopWatch("Init playerGameDetails");

        StopWatchHelper.StartWatch("Init difficultyHandler");
        // Difficulty starts at NORMAL and speed at TConfig.I.forcedSpeed; both handlers are
        // clearables, so a ClearGame can reset them.
        difficultyHandler.SetDifficultyChoice(DifficultyChoice.NORMAL);
        clearables.Add(difficultyHandler);

        gameSpeedHandler.SetSpeedChoice(TConfig.I.forcedSpeed);
        clearables.Add(gameSpeedHandler);
        StopWatchHelper.StopWatch("Init difficultyHandler");
        StopWatchHelper.StopWatch("T1");

        StopWatchHelper.StartWatch("T2");
        StopWatchHelper.StartWatch("SetLanguage");
        LocalizationEngine.SetLanguage("English", false);
        StopWatchHelper.StopWatch("SetLanguage");

        StopWatchHelper.StartWatch("Init - spritesHandler");
        spritesHandler.Initialise();
        StopWatchHelper.StopWatch("Init - spritesHandler");

        StopWatchHelper.StartWatch("Init - specialFXHandler");
        specialFXHandler.Initialise();
        clearables.Add(specialFXHandler);
        StopWatchHelper.StopWatch("Init - specialFXHandler");

        // CreaturePicker.I is only registered for clearing here; its Initialise is not called in
        // this method.
        clearables.Add(CreaturePicker.I);

        StopWatchHelper.StartWatch("Init - audioController");
        audioController.Initialise();
        musicController.Initialise();
        StopWatchHelper.StopWatch("Init - audioController");

        StopWatchHelper.StartWatch("Init - cameraResizer");
        // Set for the whole boot. PostAwakeCO clears it just before FinishedPostAwake, but when
        // LOAD_ASYNCH_AWAKE is false that coroutine returns before reaching the reset.
        CameraResizer.IGNORE_RESOLUTION_SETTING_DURING_LOAD = true;
        cameraResizer.Initialise();
        cameraZoomer.Initialise();
        StopWatchHelper.StopWatch("Init - cameraResizer");

        toolTipPopUp.Initialise();

        unlocksHandler = new UnlocksHandler();

        StopWatchHelper.StartWatch("Init - researchRandomizer");
        researchRandomizer.Initialise(this);
        StopWatchHelper.StopWatch("Init - researchRandomizer");

        StopWatchHelper.StartWatch("Init - grid");
        grid.Init();
        StopWatchHelper.StopWatch("Init - grid");
        StopWatchHelper.StopWatch("T2");

        StopWatchHelper.StartWatch("T6");

        StopWatchHelper.StartWatch("Init - gameElementsInfosController");
        gameElementsInfosController.Initialise();
        clearables.Add(gameElementsInfosController);
        StopWatchHelper.StopWatch("Init - gameElementsInfosController");

        StopWatchHelper.StartWatch("Init - mapController");
        // The map needs the grid from Grid.I, and walkableGrid then needs both, so these three
        // steps keep this order.
        mapController.Initialise(grid);
        clearables.Add(mapController);
        StopWatchHelper.StopWatch("Init - mapController");

        StopWatchHelper.StartWatch("Init - walkableGrid");
        walkableGrid = gameObject.AddComponent<WalkableGrid>();
        walkableGrid.Initialise(grid, mapController);
        StopWatchHelper.StopWatch("Init - walkableGrid");

        StopWatchHelper.StartWatch("Init - resourcesHandler");
        resourcesHandler.Initialise();
        clearables.Add(resourcesHandler);
        StopWatchHelper.StopWatch("Init - resourcesHandler");

        StopWatchHelper.StartWatch("Init - specialStatesHandler");
        specialStatesHandler.Initialise();
        StopWatchHelper.StopWatch("Init - specialStatesHandler");
        StopWatchHelper.StopWatch("T6");

        StopWatchHelper.StartWatch("T7 - Creatures");

        creaturesHandler.Initialise();
        clearables.Add(creaturesHandler);
        StopWatchHelper.StopWatch("T7 - Creatures");

        StopWatchHelper.StartWatch("T7 - Pips");
        pipsHandler.Initialise();
        clearables.Add(pipsHandler);
        StopWatchHelper.StopWatch("T7 - Pips");

        StopWatchHelper.StartWatch("Init ExplorationHandler");
        ExplorationHandler.Initialise();
        clearables.Add(ExplorationHandler);
        StopWatchHelper.StopWatch("Init ExplorationHandler");

        StopWatchHelper.StartWatch("T7 - Cutscenes");
        GameCutscenesHandler.Initialise();
        clearables.Add(GameCutscenesHandler);
        StopWatchHelper.StopWatch("T7 - Cutscenes");

        // The exploration bar is optional: it is only initialised and added to the hiding menus
        // when present in the scene.
        var eb = FindObjectOfType<ExplorationBarUI>();
        if (eb != null)
        {
            eb.Initialise();
            ingameHidingMenus.Add(eb);
        }


        StopWatchHelper.StartWatch("T7 - GUI A");

        cursorGui.Initialise();
        dayTimeAnimation.Initialise();
        // The animation component is added to this GameObject and linked to dayTimeAnimation
        // before actionsHandler receives it.
        ActionsNextTurnAnimation actionNextTurnAnimation = gameObject.AddComponent<ActionsNextTurnAnimation>();
        actionNextTurnAnimation.Initialize(dayTimeAnimation);
        actionsHandler = new ActionsHandler();
        actionsHandler.Initialise(ActionsUi, actionNextTurnAnimation);
        clearables.Add(ActionsUi); // It shouldn't matter, but it's better for the actionsHandler to initialise before its ui elements in clearables
        StopWatchHelper.StopWatch("T7 - GUI A");

        StopWatchHelper.StartWatch("T7 - GUI B");
        customInfoPanel.Initialise();
        scalesHandler.Initialise();
        clearables.Add(scalesHandler);
        SyncAnimationsHandler.Initialise();
        clearables.Add(SyncAnimationsHandler);
        WorldPropsHandler.Initialise();
        ScalePropsHandler.Initialise();
        clearables.Add(ScalePropsHandler);
        WindHandler.Initialise();
        StopWatchHelper.StopWatch("T7 - GUI B");

        StopWatchHelper.StartWatch("T7 - GUI C");
        daysMenuHandler.Initialise();
        ingameHidingMenus.Add(daysMenuHandler);

        StopWatchHelper.StartWatch("Day Time Anim");
        // Both are found by type; dayNightCycle needs dayTimeAnimation, which was initialised in
        // the GUI A block above.
        yearController = FindObjectOfType<YearController>();
        dayNightCycle = FindObjectOfType<DayNightCycle>();
        dayNightCycle.Initialise(dayTimeAnimation);
        clearables.Add(dayNightCycle);
        StopWatchHelper.StopWatch("Day Time Anim");



        StopWatchHelper.StartWatch("Day Color Handler");
        // Needs dayNightCycle, so it must follow the block above.
        dayColorHandler = FindObjectOfType<DayColorHandler>();
        dayColorHandler.Initialise(dayNightCycle);
        clearables.Add(dayColorHandler);
        StopWatchHelper.StopWatch("Day Color Handler");

        StopWatchHelper.StartWatch("Names handler");
        namesHandler.Initialise();
        StopWatchHelper.StopWatch("Names handler");
        StopWatchHelper.StopWatch("T7 - GUI C");

        StopWatchHelper.StartWatch("T8");
        expansionController.Initialise();
        tutorialController.Initialise();
        clearables.Add(tutorialController);

        worldReposition.Reposition();

        daysGui.Initialise();
        eventGui.Initialise();

        // The prediction list and battle handler are found before eventController, which receives
        // uiPredictionList.
        uiPredictionList = FindObjectOfType<UIPredictionsList>();
        uiPredictionList.Initialise();
        PredictionBattleHandler = FindObjectOfType<PredictionBattleHandler>();
        PredictionBattleHandler.Initialise();
        messageStack.Initialise();
        researchTree.Initialise(researchHandler);

        // Both exploration panels are optional and skipped when unassigned.
        if (ExplorationPanelUI != null)
        {
            ExplorationPanelUI.Initialise(ExplorationHandler);
        }

        if (ExplorationResultPanelUI != null)
        {
            ExplorationResultPanelUI.Initialise();
        }

        // Receives cRandom, scalesHandler, eventGui and uiPredictionList, all initialised earlier
        // in this method.
        eventController.Initialise(cRandom, scalesHandler, eventGui, uiPredictionList, false);
        clearables.Add(eventController);

        // Setup Scales UI
        scalesHandlerGUI = FindObjectOfType<UIScalesHandler>();
        // The handler is bound before Initialise runs, and the UI then joins the in-game hiding
        // menus.
        scalesHandlerGUI.SetHandler(scalesHandler);
        scalesHandlerGUI.Initialise();
        ingameHidingMenus.Add(scalesHandlerGUI);

        yearController.Initialise(eventController);

        // Reuses a PassTurnController already on this GameObject when one exists, instead of
        // adding a second.
        passTurnController = gameObject.GetOrAddComponent<PassTurnController>();
        passTurnController.Initialise(this, eventController);
        clearables.Add(passTurnController);
        StopWatchHelper.StopWatch("T8");
        StopWatchHelper.StopWatch("GameController - phase 1");

        // Save Systems
        StopWatchHelper.StartWatch("T9");
        // Creates all save systems and tries to preload the last slot; see InitSaveSystem for when
        // the result is true.
        bool somethingMissingFromLoad = InitSaveSystem();
        StopWatchHelper.StopWatch("T9");

        // T10
        StopWatchHelper.StartWatch("T10");

        // Init after Load, for static vars etc
        if (!LOAD_ASYNCH_AWAKE)
        {
            statisticsHandler.Initialise(saveSystemStats);
            statisticsHandler.Increment(StatisticType.N_APP_STARTED);
        }

        playTimeHandler = gameObject.AddComponent<PlayTimeHandler>();
        clearables.Add(playTimeHandler);

        cameraIntroController.Initialize();

        optionsMessage = guiMain.GetComponentInChildren<OptionsMessage>(true);

        // Optional: Unity's object truth test skips it when unassigned or destroyed.
        if (eventopedia)
        {
            eventopedia.Initialise();
        }

        customAreaPanel.Initialise();

        /* RESEARCH CHOICE */
        if (confirmNextTurnPanel != null)
        {
            confirmNextTurnPanel.Initialise();
        }


        gameLogGUI.Initialise();
        midBottomUIArea.Initialise();
        // gameLogGUI's flag decides where the log and the mid-bottom area go: hidden with the
        // front menus during pass turn, or kept in the always-active group.
        if (!gameLogGUI.onAlwaysDuringPlay)
        {
            ingameHidingMenus.Add(midBottomUIArea);
            ingameHidingMenus.Add(gameLogGUI);
        }
        else
        {
            alwaysActiveMenus.Add(midBottomUIArea);
            alwaysActiveMenus.Add(gameLogGUI);
        }

        exchangesListAreaUI.Initialise();
        exchangesListAreaUI.DisableManualControlForever();
        ingameHidingMenus.Add(exchangesListAreaUI);

        unlockBarAreaUI.Initialise();
        ingameHidingMenus.Add(unlockBarAreaUI);

        BoonsRecapMenu.Initialise();
        clearables.Add(BoonsRecapMenu);

        UnlocksMenu.Initialise();
        clearables.Add(UnlocksMenu);

        variousWarningsHandler.Initialise();
        ingameHidingMenus.Add(variousWarningsHandler);

        commonButtonsMenu.Initialise();
        alwaysActiveMenus.Add(commonButtonsMenu);

        skyScreen.Initialise();

        StopWatchHelper.StopWatch("T10");

        // T11
        StopWatchHelper.StartWatch("T11");

        // arrowsHandler and generalPopUpSpawner are only registered for clearing here; they get no
        // Initialise call in this method.
        clearables.Add(arrowsHandler);

        mobileFixer.Initialise();

        floatingManager.Initialise();
        clearables.Add(floatingManager);
        clearables.Add(generalPopUpSpawner);

        StopWatchHelper.StopWatch("T11");

        // T12
        StopWatchHelper.StartWatch("T12");
        specialCreatureActionLibrary.Initialise();
        clearables.Add(specialCreatureActionLibrary);
        CustomEventAnimationsHandler.Initialise();

        achievementsHandler = new AchievementsHandler();
        achievementsHandler.Initialise();
        mediaHandler.Initialise();
        socialHandler.Initialise();
        moveLibrary.Initialise();
        clearables.Add(moveLibrary);

        SideMistsController = WorldTransform.gameObject.GetComponentInChildren<SideMistsController>();

        StopWatchHelper.StopWatch("T12");

        // T13
        StopWatchHelper.StartWatch("T13");

        // With asynchronous boot the game start is prepared at the end of PostAwakeCO instead,
        // after the save systems and definitions exist.
        startGameController.Initialise(this, cameraIntroController);
        if (!LOAD_ASYNCH_AWAKE)
        {
            startGameController.PrepareStartOfTheGame();
        }

        StopWatchHelper.StopWatch("T13");

        StopWatchHelper.StopWatch("GameController Awake");
    }

    private bool InitSaveSystem()
    {
        // Returns true only when the local file loaded (so this is not a first run) but the last
        // slot could not be preloaded.
        bool somethingMissingFromLoad = false;

        // First load the local
        saveSystemLocal = new JSONSaveSystem();
        saveSystemLocal.Initialise("local", 0, false, false);
        bool isFirstPlayHere = false;
        try
        {
            // Any exception from Load is treated as a first run: the local file is reset and saved
            // again, and the slot result can no longer report missing data.
            saveSystemLocal.Load();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("Could not load Local data. This is probably the first play here.");
            isFirstPlayHere = true;

            saveSystemLocal.ResetAndSave();
            // On Steam Deck, a first run forces minimum font size and 1280x800, both in OConfig
            // and in the local file, which is saved again.
            if (PlatformManager.IsOnSteamDeck)
            {
                Debug.LogError("Forced steam deck local data");
                OConfig.Instance.ForceMinFontSize = true;
                OConfig.Instance.resWidth = 1280;
                OConfig.Instance.resHeight = 800;
                saveSystemLocal.SetString("options_minimum_font_size", "y");
                saveSystemLocal.SetString("options_resolution", "1280x800 60Hz");
                saveSystemLocal.Save();
            }
        }

        // The local data manager wraps saveSystemLocal, so it must be built after the load attempt
        // above.
        LocalDataManager = new LocalDataManager(saveSystemLocal);

        SaveGameData = new SaveGameData();
        SaveGameData.Initialise(this);

        // These are created without a slot; saves later force game, options and stats onto the
        // profile save system's slot.
        saveSystemGame = new JSONSaveSystem();
        saveSystemOptions = new JSONSaveSystem();
        saveSystemStats = new JSONSaveSystem();
        saveSystemProfile = new JSONSaveSystem();

        PlayerProfileData = new PlayerProfileData();
        PlayerProfileData.Initialise(saveSystemProfile);

        // Example: local file loaded fine, then PreloadLastSlot returns false, so true is
        // returned; on a first run a false preload is ignored.
        if (!LocalDataManager.PreloadLastSlot() && !isFirstPlayHere)
        {
            somethingMissingFromLoad = true;
        }

        return somethingMissingFromLoad;
    }

    /// <summary>
    /// Coroutine form of InitSaveSystem: the slot preload is awaited and a failure sets
    /// errorsLoading to true, which is never reset to false here. The Steam Deck defaults are not
    /// applied in this path.
    /// </summary>
    private IEnumerator InitSaveSystemCO(Ref<bool> errorsLoading)
    {
        // First load the local
        saveSystemLocal = new JSONSaveSystem();
        saveSystemLocal.Initialise("local", 0, false, false);
        bool isFirstPlayHere = false;
        try
        {
            saveSystemLocal.Load();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("Could not load Local data. This is probably the first play here.");
            isFirstPlayHere = true;

            saveSystemLocal.ResetAndSave();
        }

        LocalDataManager = new LocalDataManager(saveSystemLocal);

        SaveGameData = new SaveGameData();
        SaveGameData.Initialise(this);

        saveSystemGame = new JSONSaveSystem();
        saveSystemOptions = new JSONSaveSystem();
        saveSystemStats = new JSONSaveSystem();
        saveSystemProfile = new JSONSaveSystem();

        PlayerProfileData = new PlayerProfileData();
        PlayerProfileData.Initialise(saveSystemProfile);

        // The preload writes its success into result, which is read only after the yield
        // completes.
        Ref<bool> result = new Ref<bool>();
        yield return LocalDataManager.PreloadLastSlotCO(result);

        if (!result.r && !isFirstPlayHere)
        {
            errorsLoading.Set(true);
        }
    }

    //==========================================================================================================
    // POST AWAKE ASYNC TASKS
    //==========================================================================================================
    public Ref<GameLoader> gameLoader { get { return GameLoader.I; } }
    public IEnumerator PostAwakeCO()
    {
        // With synchronous boot, every step below already ran in ActualAwake, so only the
        // completion flag is set.
        if (!LOAD_ASYNCH_AWAKE)
        {
            FinishedPostAwake = true;
            yield break;
        }

        // Steps are awaited one after another; the loading text only changes when a GameLoader
        // reference is set.
        yield return audioController.InitialiseCO();

        // The options generator comes from the same GameObject and must finish its own setup
        // before optionsMessage.Initialise.
        optionsMessage.generator = optionsMessage.GetComponent<OptionsGenerator>();
        yield return optionsMessage.generator.InitialiseCO();
        optionsMessage.Initialise();

        // Fills the GameLoader reference from the scene only when it is still empty.
        if (GameLoader.I.isNull)
        {
            GameLoader.I.Set(FindObjectOfType<GameLoader>());
        }

        if (gameLoader.isSet)
        {
            gameLoader.r.SetLoadingMessage(LocalizationEngine.GetText("loading_hints"));
        }

        InstructionsHandler iho = InstructionsHandler.I;
        // Registered for clearing before its post-awake step, so ClearGame resets it even if that
        // step is still running.
        clearables.Add(iho);
        yield return iho.PostAwakeCO();

        if (gameLoader.isSet)
        {
            gameLoader.r.SetLoadingMessage(LocalizationEngine.GetText("loading_traits"));
        }
        yield return traitsHandler.LoadAllCO();

        if (gameLoader.isSet)
        {
            gameLoader.r.SetLoadingMessage(LocalizationEngine.GetText("loading_ui"));
        }
        yield return resourcesPoolGui.InitialiseCO(resourcesHandler);



        // Event definitions are loaded before buildingsHandler and researchHandler are initialised
        // below.
        yield return eventController.LoadAvailableEventDefinitionsCO(true);


        StopWatchHelper.StartWatch("T7 - Buildings");
        buildingsHandler.Initialise();
        clearables.Add(buildingsHandler);
        StopWatchHelper.StopWatch("T7 - Buildings");

        researchBarGUI.Initialise();
        // Needs buildingsHandler from just above, researchRandomizer from ActualAwake and
        // researchBarGUI, which is initialised first.
        researchHandler.Initialise(buildingsHandler, researchRandomizer, researchBarGUI);
        clearables.Add(researchHandler);


        buildingInfo = FindObjectOfType<BuildingViewerInfo>();
        buildingInfo.Initialise();
        // Needs both buildingsHandler and researchHandler, so it must stay after them.
        BuildingPlacementHandler.Initialise(buildingsHandler, researchHandler);
        // buildingViewer joins the in-game hiding menus only here, so front-menu operations run
        // before this point skip it.
        ingameHidingMenus.Add(buildingViewer);
        buildingActionMenu.Initialise();
        exchangeListUI.Initialise();
        creatureSelectionUI.Initialise();
        yield return ActionsUi.InitialiseCO();
        yield return ActionsUi_Left.InitialiseCO();


        PlayerProfileData.LoadGameDefinitionsState();



        // Statistics and highscores use the stats and profile save systems created in
        // InitSaveSystem.
        statisticsHandler.Initialise(saveSystemStats);
        statisticsHandler.Increment(StatisticType.N_APP_STARTED);
        highScoreHandler.Initialise(saveSystemProfile);

        startGameController.PrepareStartOfTheGame();

        // Runs on this behaviour, so a ClearGame during it stops it through StopAllCoroutines.
        StartCoroutine(BackgroundTasksPostAwakeCO());

        CameraResizer.IGNORE_RESOLUTION_SETTING_DURING_LOAD = false;
        // Set last, after the resolution override is lifted and the game start is prepared.
        FinishedPostAwake = true;
    }
    //==========================================================================================================


    //==========================================================================================================
    // GATHERING REFERENCES
    //==========================================================================================================
    private void GatherReferences()
    {
        // mapController is not an inspector-only field: it is always replaced by the MapController
        // on the grid's GameObject.
        mapController = grid.gameObject.GetComponent<MapController>();
    }



    //==========================================================================================================
    // GAME LOGIC (CALLED AT START)
    //==========================================================================================================


    public bool CanLoadGame()
    {
        // False when loading is disabled in GConfig or no saved game exists; only the second case
        // is logged.
        if (!GConfig.I.enableLoading)
        {
            return false;
        }

        if (!SaveGameData.HasGameToLoad())
        {
            Debug.LogWarning("No data to load!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Three modes. A new game reseeds, resets profile, statistics and events, and generates
    /// terrain. A load (newgame false) reseeds and rebuilds terrain with IsCurrentlyLoading true.
    /// clearOnly skips seeding and terrain and only resets state, as ReturnToMainCO does.
    /// </summary>
    public IEnumerator ClearGame(bool newgame = false, bool clearOnly = false)
    {
        /* If I press ESC while the intro is running, I want to skip it first of all */
        if(tutorialController.IsCurrentlyShowing())
        {
            tutorialController.SkipTutorial(false);
        }

        IsGeneratingGame = true;
        IsCurrentlyLoading = !newgame;
        gamePhase = GamePhase.INTRO;
        // Stops every coroutine started on this behaviour, such as a pending gathering wait or a
        // background task. ReturnToMain runs its clearing chain on cameraIntroController, so this
        // call does not stop that chain.
        StopAllCoroutines();

        // A following zoom is reset first so the camera is not left tracking an object that is
        // about to be cleared.
        if(I.cameraZoomer.IsZoomFollowing)
        I.cameraZoomer.ResetZoom(false);

        if (!clearOnly)
        {
            Config.InitialiseStaticForGame();

            if (newgame)
            {
                if (VersionChecker.I)
                {
                    // The version text is stamped only on new games, and only when a
                    // VersionChecker exists.
                    playerGameDetails.saveData.gameVersion = VersionChecker.I.VersionText;
                }
            }

            // RANDOM INITIALIZATION
            if (Config.IN_TUTORIAL_SCENE)
            {
                // The tutorial scene takes its seed from tutorialController, ahead of any debug
                // setting.
                cRandom.Initialize(tutorialController.randomSeed);
            }
            else if (TConfig.I.useFixedRandomSeed && TConfig.I.allowDebugSkipsAndKeys)
            {
                Debug.LogError($"[Config] Using Fixed random seed {TConfig.I.fixedRandomSeed}");
                // A fixed seed needs both useFixedRandomSeed and allowDebugSkipsAndKeys; otherwise
                // the default Initialize is used.
                cRandom.Initialize(TConfig.I.fixedRandomSeed);
            }
            else
            {
                cRandom.Initialize();
            }
        }

        // Clears run in registration order from ActualAwake and PostAwakeCO.
        for (int i = 0; i < clearables.Count; i++)
        {
            clearables[i].Clear();
        }

        resourcesPoolGui.Clear();
        researchTree.Clear();
        StaticInput.StoppingGridFocus = false;
        // These UID collections are static, so they would carry entries into the next game without
        // this.
        Creature.UIDs.Clear();
        Building.UIDs.Clear();
        EventPrediction.UIDs.Clear();

        // The controller save data is replaced before SaveGameData.Clear, so nothing from the
        // previous game's flags (gameEnded, postEndGame) remains.
        saveData = new GameControllerSaveData();
        SaveGameData.Clear();

        if (!clearOnly)
        {
            // The grid is rebuilt only when its size changed; that result is also passed to
            // RegenerateTerrain.
            bool regenerateGrid = grid.ChangedSize;
            if (regenerateGrid)
            {
                yield return RegenerateGrid();
            }

            // StartNewDay adds one before the first turn, so StartDay 0 makes the first played day
            // 1.
            CurrentDay = TConfig.I.StartDay;
            cameraZoomer.ResetZoomLevel();
            yearController.Clear();
            if (newgame)
            {
                // Profile, statistics and event state are reset only for a new game; a load keeps
                // them for the save data to fill.
                PlayerProfileData.InitNewGame();
            }

            if (newgame)
            {
                statisticsHandler.ResetGame();
            }

            if (newgame)
            {
                eventController.NewGameReinit();
            }

            yield return mapController.RegenerateTerrain(regenerateGrid, newgame, false);
            if (newgame)
            {
                // The walkable grid is refreshed here only for new games; loaded games refresh it
                // at the next StartTurnLogic.
                walkableGrid.RefreshWalkableGrid();
            }
            WindHandler.ResetGame();



            // If not NG, then we will have noticed
            if (newgame)
            {
                // A new game records the camera's current view centre into the fresh save data;
                // otherwise the camera takes the centre held in saveData.
                saveData.ViewCenterX = CameraZoomer.I.ViewCenter.x;
                saveData.ViewCenterY = CameraZoomer.I.ViewCenter.y;
            }
            else
            {
                CameraZoomer.I.ViewCenter.x = saveData.ViewCenterX;
                CameraZoomer.I.ViewCenter.y = saveData.ViewCenterY;
            }

            Debug.LogError($"Current ViewCenter: {CameraZoomer.I.ViewCenter}");
        }

        // Everything from here runs in all three modes, including clearOnly.
        I.buildingsHandler.ResetDynamicDefs();

        Pause.Clear();

        // into back to normal music
        musicController.SetLounge(false);

        BuildingPlacementHandler.ResetIt();
        eventGui.PlaceOutOfSight();
        uiPredictionList.Clear();

        // Menus are hidden without animation and without forcing, and the always-active group is
        // hidden as well.
        HideFrontMenus(false, false);
        HideAlwaysActiveMenus();

        cursorGui.ResetToDefault();
        scalesHandlerGUI.ResetState(newgame, clearOnly);

        EventExtensions.Trigger(onResetApocalypse);

        SideMistsController.ResetGameState();

        // Both flags go down only after every step above, including the awaited grid and terrain
        // work.
        IsCurrentlyLoading = false;
        IsGeneratingGame = false;

        if (newgame)
        {
            // The unique version is stamped at the very end, after PlayerProfileData.InitNewGame
            // and the other resets.
            playerGameDetails.saveData.uniqueVersion = VersionChecker.UNIQUE_VERSION;
        }
    }

    /// <summary>
    /// Order matters: grid cells, then the map (awaited), a frame, the walkable grid, another
    /// frame, then world repositioning on the new size.
    /// </summary>
    public IEnumerator RegenerateGrid()
    {
        grid.Create();
        yield return mapController.Create();
        yield return null;
        walkableGrid.Create();
        yield return null;
        worldReposition.Reposition();
    }

    public void SetPaused(bool paused)
    {
        // PausedFinal also counts the global Pause state, so clearing this flag alone may not
        // unpause.
        this.paused = paused;
    }

    /// <summary>
    /// True when either this flag or Pause.On is set.
    /// </summary>
    public bool PausedFinal => paused || Pause.On;

    public bool HasJustLoadedData()
    {
        return _justLoadedData;
    }

    public void SetJustLoaded()
    {
        // The only setter that turns the flag on; StartNewDay and the off-screen phase turn it
        // off.
        _justLoadedData = true;
    }

    //----------------------------------------------------------------------------------------
    // DEBUG KEYS
    //----------------------------------------------------------------------------------------

    private void Update()
    {
        // Experimental and debug shortcuts are polled every frame; cursor hiding is checked last,
        // whatever keys are pressed.
        if (!IsPlayTime())
        {
            // Ctrl+Shift+C forces a cloud upload of all four save files, but only outside
            // PLAY_TIME.
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) &&
                        Input.GetKeyDown(KeyCode.C))
            {
                Debug.LogError("Force push to cloud");
                StartCoroutine(ForceUploadToCloud());
            }
        }

        if (VersionChecker.EXPERIMENTAL && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.L))
        {
            Debug.LogError("SWITCHING LOCALIZATION MODE");
            TConfig.I.cheatForLocalization = !TConfig.I.cheatForLocalization;
        }

        // Ctrl+Shift+O toggles a TConfig flag that the next StartNewDay reads to jump close to the
        // next boss.
        if (VersionChecker.EXPERIMENTAL && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.O))
        {
            Debug.LogError("SWITCHING JUMP MODE");
            TConfig.I.JumpToNextBossNextTurn = !TConfig.I.JumpToNextBossNextTurn;
        }

        if (VersionChecker.EXPERIMENTAL && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.U))
        {
            StartCoroutine(TConfig.I.TestAddUnlockPointsCO());
        }

        // The remaining shortcuts need Config.DEBUG_KEYS and are single key presses, some with
        // Ctrl or Shift.
        if (Config.DEBUG_KEYS)
        {
            //------------------------------------------------------------------------------------------

            if (Input.GetKeyDown(KeyCode.A))
            {
                achievementsHandler.CheckAchievements();
                achievementsHandler.PrintStatus();
            }
            /* EVENTS */
            // Use predictions
            if (Input.GetKeyDown(KeyCode.F))
            {
                // Takes the first prediction that is due this turn and not yet passed, or due next
                // turn; with none, only the logs are written.
                EventPrediction pred = eventController.nextPredictionsList.FirstOrDefault(x => (x.turnsBeforeArrival == 0 && !x.IsPassed()) || x.turnsBeforeArrival == 1);

                if (pred != null)
                {
                    eventController.TestChooseEventForPrediction(pred);
                }

                Debug.LogError(eventController.GetPastEventsListString());
                Debug.LogError(eventController.CompleteChoiceStatus);
            }

            // Save choices to file
            if (Input.GetKeyDown(KeyCode.G))
            {
                eventController.SaveEventStatusToFile();
            }

            // CHEAT ON/OFF
            if (Input.GetKeyDown(KeyCode.C))
            {
                TConfig.I.cheatModeOn = !TConfig.I.cheatModeOn;
            }

            //------------------------------------------------------------------------------------------

            // TIMESCALE
            if (Input.GetKeyDown(KeyCode.Backslash))
            {
                // Backslash sets 0.25x, and keys 1 to 4 set 1x, 5x, 15x and 100x through
                // SetDebugTimeScale.
                SetDebugTimeScale(0.25f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                SetDebugTimeScale(1f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                SetDebugTimeScale(5f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                SetDebugTimeScale(15f);
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                SetDebugTimeScale(100f);
            }

            //------------------------------------------------------------------------------------------

            /* UNLOCK ALL */
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Space))
            {
                buildingsHandler.DebugActivateAllBuildings();
            }

            /* LOAD SAVE */
            if (gamePhase != GamePhase.CUTSCENE)
            {
                // Shift+S saves, and Shift+L loads immediately only when a saved game exists;
                // cutscenes block these and the retry, lose and win keys.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.S))
                {
                    TryToSaveGame();
                }

                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.L))
                {
                    // Launch from here
                    if (SaveGameData.HasGameToLoad())
                    {
                        startGameController.LoadGame_Immediate(true);
                    }
                    else
                    {
                        Debug.LogWarning("NO DATA TO LOAD! CANNOT LOAD!");
                    }
                }

                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.T))
                {
                    /* TEST */
                    StartCoroutine(SaveGameData.Test(this));
                }

                /* RETRY */
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.R))
                {
                    startGameController.RetryGame_Immediate();
                }

                /* GAME OVER */
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.K))
                {
                    // Ctrl+K ends the game as lost with bloody kills; Ctrl+W calls WinGame
                    // directly, without going through CheckEnd.
                    GratitiousEndGame();
                }

                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.W))
                {
                    WinGame();
                }
            }
        }

        cursorGui.CheckHiding();
    }

    public void SetDebugTimeScale(float f)
    {
        // Both values are set, so debugTimeScale records the last chosen scale.
        debugTimeScale = f;
        Time.timeScale = f;
    }

    public void GratitiousEndGame()
    {
        // The parameterless overload always uses bloody kills.
        GratitiousEndGame(true);
    }

    public void GratitiousEndGame(bool bloody)
    {
        if (tutorialController.IsCurrentlyShowing())
        {
            tutorialController.SkipTutorial(false);
        }

        // The tutorial and pause menus are closed even when the game has already ended, before the
        // END check below.
        ClearPauseMenus();

        if (gamePhase == GamePhase.END)
        {
            return;
        }

        // IsQuitting is true only while every inner terrain's building is ruined and each alive
        // non-elder creature is killed.
        IsQuitting = true;

        foreach (MapTerrain mt in mapController.GetAllInnerTerrains())
        {
            mt.RuinBuilding();
        }

        foreach (Creature c in creaturesHandler.GetAllAliveCreatures())
        {
            if (!c.IsElder)
            {
                c.Kill(bloody);
            }
        }

        IsQuitting = false;

        // Always ends as lost, even though no lose condition was checked.
        EndGame(GameResultType.lost);
    }

    public void QuitGame()
    {
        // quitting is set before Application.Quit, so it is already true when OnApplicationQuit
        // runs.
        quitting = true;
        Application.Quit();
    }





    /// <summary>
    /// Off screen means after boot, since no fading is applied
    /// </summary>
    public IEnumerator StartGame_OffScreenPhase(bool loadFromData, bool checkSaveProfile = true)
    {
        // With checkSaveProfile false, the method treats the save as present even if HasGameToLoad
        // is false.
        bool hasSomethingToLoad = SaveGameData.HasGameToLoad() || !checkSaveProfile;

        if (loadFromData && hasSomethingToLoad)
        {
            // The save file and the player details are read first, before runtime balance, so the
            // rest of the start can use them.
            yield return saveSystemGame.LoadCO();
            yield return SaveGameData.LoadPlayerGameDetailsOnly(this);
        }
        yield return ExperimentalHandler.ReadRuntimeBalance();

        if (PlatformManager.Initialized)
        {
            PlatformManager.Instance.RequestStats();
        }

        // Clears the previous run's load-bug flag and bug log before loading.
        hadLoadBug = false;
        bugReportHandler.ResetCompleteLogFile();
        IsGeneratingGame = true;
        IsCurrentlyLoading = true;
        StopWatchHelper.StartWatch("GameController - Start Game - Offscreen");

        gamePhase = GamePhase.INTRO;

        if (VERBOSE)
        {
            Debug.Log($"Game phase:{gamePhase}");
        }

        musicController.SetLounge(false);

        // Research tiers, event start and first-game unlocks run for both new and loaded games.
        researchHandler.InitialiseTiersAndContainers();
        eventController.StartGame();
        unlocksHandler.CheckFirstGameUnlocks();

        string dbg = "";
        // Cleared before the load; only SetJustLoaded turns it back on, so a load that never calls
        // it continues as a new game below.
        _justLoadedData = false;


        // Read from save
        if (loadFromData)
        {
            if (SaveGameData.HasGameToLoad() || !checkSaveProfile)
            {
                dbg += "Loading data!\n";
                _justStartedNewGame = false;
                bool loadCompleted = false;
                // History loading is guarded: an exception marks hadLoadBug and skips
                // SaveGameData.Load, and with skipThrowingSafeCoroutines set it is rethrown
                // instead.
                try
                {
                    HistoryHelper.I.LoadHistory();
                    loadCompleted = true;
                }
                catch (Exception e)
                {
                    if (DConfig.I.skipThrowingSafeCoroutines) { throw e; }
                    loadCompleted = false;
                    Debug.LogError("Exception on load: " + e.Message + "\n" + e.StackTrace);
                    hadLoadBug = true;
                }

                if (hadLoadBug)
                {
                    // The error report is sent and awaited before the rest of the start continues.
                    yield return bugReportHandler.SendErrorReportCO("Error while loading game state.", true);
                }

                if (loadCompleted)
                {
                    // The full save is loaded only after the history loaded, and only then is
                    // N_GAMES_LOADED counted.
                    yield return SaveGameData.Load(this);
                    statisticsHandler.Increment(StatisticType.N_GAMES_LOADED);
                }
            }
            else
            {
                dbg += "NO DATA TO LOAD!\n";
            }
        }

        // Progress notices go through the map only when it does not load in blocking mode; the
        // next frame is yielded either way.
        if (!MapController.BLOCKING_LOAD)
        {
            yield return mapController.Notify(LocalizationEngine.GetText("map_load_11"));
        }
        yield return null;

        BuildingPlacementHandler.RecomputeDistances(true, false);

        // The choice of path rests on _justLoadedData and not on loadFromData, so a failed load
        // falls into the new-game generation here.
        if (!HasJustLoadedData())
        {
            dbg += "Creating new data!\n";
            _justStartedNewGame = true;
            yield return InitialiseNewGameStart();
            statisticsHandler.Increment(StatisticType.N_GAMES_STARTED);
        }
        else
        {
            dbg += "Loading existing data!\n";
            // Loaded games only refresh the known pop-ups, since their state came from the save.
            resourcesPoolGui.RefreshShownKnownPopUps(false);
        }

        yield return researchTree.CreateAllResearchInstancesCO();

        // The info UIs are pre-generated on the first start of this Game instance only.
        if (!hasPreloaded)
        {
            yield return gameElementsInfosController.PreGenerateInfoUIsCO();
            hasPreloaded = true;
        }


        instructionsHandler.StartCheckingForInstructions();
        tutorialController.Prepare();

        statisticsHandler.InitialiseLogging(_justLoadedData);
        elderDefinitionHandler.GetCurrentElderDefinition().SetEncountered();
        // Scales get _justStartedNewGame, which is true only on the generated-game branch above.
        scalesHandler.InitCurrentGame(_justStartedNewGame);
        resourcesHandler.InitCurrentGame();


        if(DConfig.I.unlockVerbose)
        {
            Debug.Log($"[Unlock] Clearing start unlock queue to not make things complex");
        }
        // Unlocks queued during the start are dropped, as the verbose log says, so they are not
        // shown on screen.
        unlockMessage.ClearQueue();
        
        PConfig.I.InitialiseStartGameValues();
        if (!loadFromData)
        {
            // Test game actions run only for games not loaded from data.
            TConfig.I.StartGameTestGameActions();
        }

        // For a new game outside the tutorial with cutscenes on, every pip and the elder are
        // hidden so the intro cutscene can reveal them.
        if (!loadFromData && !Config.IN_TUTORIAL_SCENE && !TConfig.I.SkipCutscenes)
        {
            pipsHandler.GetAllPips().ForEach(x =>
            {
                x.Hide();
            });

            elder.Hide();
        }

        if (!loadFromData && Config.IN_TUTORIAL_SCENE)
        {
            tutorialController.InitTutorialStuff();
        }

        // Pulse info is reset on every current building and creature for both new and loaded
        // games.
        foreach (Building b in buildingsHandler.currentBuildings)
        {
            b.PulseInfoReset();
        }

        foreach (Creature c in creaturesHandler.GetAllCreatures())
        {
            c.PulseInfoReset();
        }

        if (loadFromData)
        {
            // The pip list is cleaned up only after a load.
            pipsHandler.CleanupPipList();
        }

        mapController.OnGameStartedOffscreen();

        StopWatchHelper.StopWatch("GameController - Start Game - Offscreen");

        if (!MapController.BLOCKING_LOAD)
        {
            yield return mapController.Notify(LocalizationEngine.GetText("map_load_12"));
        }
        yield return null;

        ActionsUi.OnGameStarted();
        ActionsUi_Left.OnGameStarted();

        // The loading flags drop before the two callbacks fire, so listeners see a game that is no
        // longer loading.
        IsCurrentlyLoading = false;
        IsGeneratingGame = false;

        if (loadFromData)
        {
            EventExtensions.Trigger(onFinishedLoading);
        }

        EventExtensions.Trigger(onFinishedOffscreenPhase);

        actionsHandler.UpdateCurrentAvailableActions(true); // vital, because of ActionEnable and other matters
        // Unless the load is immediate, the method waits for the map's narration to end before
        // finishing.
        if (!StartGameController.IS_LOADING_IMMEDIATE)
        {
            while (I.mapController.isNarrating)
            {
                yield return null;
            }
        }

        Debug.Log(bugReportHandler.GetGameDetails());


        // I don't know why actually but the sidemenu is not properly hidden if I do it at Awake...
        BuildingPlacementHandler.Focus(null);
        cursorGui.SetActive(true);
        // Forces the game log's content fitter to lay itself out once.
        gameLogGUI.GetComponentInChildren<ActualContentFitter>().Trigger();

        // Runs on this behaviour, so a later ClearGame stops it if it is still working.
        StartCoroutine(BackgroundTasksPostLoadCO());
    }

    private IEnumerator BackgroundTasksPostAwakeCO()
    {
        yield return instructionsHandler.BackgroundTasksLoadingCO();
    }
    private IEnumerator BackgroundTasksPostLoadCO()
    {
        yield return researchTree.BackgroundTasksLoadingCO();
    }

    /// <summary>
    /// Rebuilds runtime state after a load in dependency order. Resources are reset in loading
    /// mode, then map, borders, events, research, creature resource values, boons and distances.
    /// Buildings (status, reserves, exchanges, assignments) follow, then the UI post-load steps,
    /// the mechanics unlock fix, food and moves.
    /// </summary>
    public IEnumerator InitialisePostLoad()
    {

        resourcesHandler.ResetResourcesDaily(loading: true);

        yield return mapController.InitialisePostLoad();
        I.BuildingPlacementHandler.RefreshBorders(false);
        yield return eventController.InitialisePostLoad();
        researchHandler.InitialisePostLoad();
        CreaturesResourcesHandler.UpdateResourceValues();
        playerGameDetails.saveData.BoonsSaveData.ReloadAllBoons();

        BuildingPlacementHandler.RecomputeDistances(forceRecompute: false);
        mapController.RefreshReachableBorders(false);

        // Each TEST_STEPS block yields a frame, logs its step number and pauses the editor with
        // Debug.Break.
        if (TEST_STEPS)
        {
            yield return null;
            Debug.LogError("Step 1");
            UnityEngine.Debug.Break();
        }

        buildingsHandler.InitialisePostLoad();
        buildingsHandler.HandleBuildingStatusChange();
        buildingsHandler.LoadReserves();

        if (TEST_STEPS)
        {
            yield return null;
            Debug.LogError("Step 2");
            UnityEngine.Debug.Break();
        }

        buildingsHandler.ReapplyAllBuildingExchanges();

        if (TEST_STEPS)
        {
            yield return null;
            Debug.LogError("Step 3");
            UnityEngine.Debug.Break();
        }

        buildingsHandler.LoadCorrectlyAssignedCreatures();

        if (TEST_STEPS)
        {
            yield return null;
            Debug.LogError("Step 4");
            UnityEngine.Debug.Break();
        }

        scalesHandlerGUI.InitialisePostLoad();
        dayColorHandler.InitialisePostLoad();
        ScalePropsHandler.InitialisePostLoad();
        GameCutscenesHandler.InitialisePostLoad();
        I.passTurnController.unlockGaugeUI.EnableIt();

        // Runs after the loaded state is in place, so any element of an unlocked mechanic that the
        // save left locked is unlocked now.
        CorrectMechanicsUnlock();

        if (TEST_STEPS)
        {
            yield return null;
            Debug.LogError("Step 5");
            UnityEngine.Debug.Break();
        }
        // Food is refreshed after the mechanics fix, which can unlock more elements.
        buildingsHandler.RefreshFood();

        moveLibrary.ResetTurn();
        // Creature modification caches are cleared last, so they are rebuilt from the fully
        // restored state.
        foreach (Creature c in creaturesHandler.GetAllCreatures())
        {
            c.ClearModificationCaches();
        }
    }

    void CorrectMechanicsUnlock()
    {
        // For each mechanic available in the unique version and unlocked, the game elements it
        // grants are unlocked too, along with its hint prefabs.
        foreach (MechanicDefinition md in MechanicsHandler.I.GetAllMechanicDefs())
        {
            // Two unbraced ifs: the block below runs only when the mechanic is both available for
            // the unique version and unlocked.
            if(MechanicsHandler.I.IsUniqueVersionAvailable(md))
            if (md.IsUnlocked())
            {

                foreach (GameElementDefinition ged in md.UnlockedElements)
                {
                    // Null entries in a mechanic's list are logged and skipped instead of stopping
                    // the loop.
                    if (ged == null)
                    {
                        Debug.LogError($"Null def in mechanic {md.name}");
                        continue;
                    }

                    // Only elements that match the active expansions and are still locked are
                    // changed, and each change is logged.
                    if (ged.MatchesExpansions)
                    {
                        if (!ged.IsUnlocked())
                        {
                            Debug.LogWarning($"Unlocked {ged.name} due to mechanic {md.name}");
                            ged.SetUnlocked(true);
                        }
                    }
                }



                foreach (GameObject hint in md.UnlockedHintsPrefabs)
                {
                    // Each hint prefab must carry an InstructionMessage, whose UUID is the hint
                    // that gets unlocked.
                    I.instructionsHandler.UnlockHint(hint.GetComponent<InstructionMessage>().UUID, false);
                }
            }
        }
    }

    IEnumerator InitialiseNewGameStart()
    {
        // Runs in a fixed order; research start is awaited before events, resources, buildings,
        // creatures and the year controller.
        scalesHandler.InitialiseNewGameStart();
        pipsHandler.InitialiseNewGameStart();
        yield return researchHandler.InitialiseNewGameStart();

        eventController.InitialiseNewGameStart();

        resourcesHandler.InitialiseNewGameStart();
        buildingsHandler.InitialiseNewGameStart();
        creaturesHandler.InitialiseNewGameStart();
        yearController.InitialiseNewGameStart();

        playerGameDetails.InitialiseNewGameStart();

        // The same mechanics fix as after a load, so new and loaded games end with matching unlock
        // state.
        CorrectMechanicsUnlock();

    }



    public void StartGame_OnScreenPhase()
    {
        // The game is in PREPARATION until the intro coroutine reaches play time; GoToNextDay
        // already accepts this phase.
        gamePhase = GamePhase.PREPARATION;
        if (VERBOSE)
        {
            Debug.Log($"Game phase:{gamePhase}");
        }

        StartCoroutine(StartGame_OnScreenPhaseCO());

    }

    private IEnumerator StartGame_OnScreenPhaseCO()
    {
        // Zooms out the first time
        cameraZoomer.ForceManualSizeToDefault();



        /* Shows overview */

        I.cursorGui.hiddenForController = false;

        // Locks or shows the front menus and hides map info before the camera focuses the centre.
        ShowStartGameGui();

        // Focuses the centre terrain by integer division: a 15-wide grid gives column 7.
        BuildingPlacementHandler.Focus(mapController.GetTerrain(Grid.GRID_SIZE_X / 2, Grid.GRID_SIZE_Y / 2));

        // Skip all this if just loaded from known data
        if (HasJustLoadedData())
        {
            // A loaded game skips the intro, the first day and the placement, and goes straight to
            // PLAY_TIME.
            StartPhasePlayTime();
        }
        else // INTRO STUFF
        {
            // After a reroll the intro cutscene and the no-reroll boon are skipped.
            if (!startGameController.justRerolled)
            {
                yield return GameCutscenesHandler.CutsceneGameIntroCO();


                if (EventController.NoRerollBoonEnabled)
                {
                    // A Serenity boss prediction is forced as the incoming prediction and its boon
                    // triggered at position 3. isRollingRerollBonus is true during the roll, and
                    // forcedIncomingPrediction is cleared once the event has run.
                    EventPrediction serenityPrediction = new EventPrediction(0, eventController.SerenityClass, EventNature.Boss, PredictionType.Boss);
                    int positionForBoon = 3;
                    eventController.forcedIncomingPrediction = serenityPrediction;

                    isRollingRerollBonus = true;
                    yield return I.passTurnController.TriggerBoon(positionForBoon, serenityPrediction);
                    yield return eventController.StartEventExecutionCO();
                    eventController.forcedIncomingPrediction = null;
                    isRollingRerollBonus = false;
                }
            }
            // The reroll marker is consumed here, so the next start plays the intro again.
            startGameController.justRerolled = false;

            // When gathering happens at the end of the day, the first gathering is run here, since
            // StartTurnLogic then skips it.
            if (Config.GATHER_RESOURCES_AT_END_OF_DAY)
            {
                StartPhaseGathering();
            }

            if (Config.SHOW_INTRO_MESSAGE)
            {
                ShowMessage("Your journey is about to start. A dark omen has been cast upon the land, will you be able to pass these adverse dark ages?");
                ShowMessage("Food is really important, so make sure you always have a lot or your pipos will die. You need pipos to perform actions, wood to build stuff.");
            }

            if (Config.SHOW_ALPHA_MESSAGE)
            {
                ShowMessage("Hi there and welcome to the Alpha DEMO of dotAGE!\nThis limited content demo will give you some idea about the final game.\nIf you have any feedback, drop a mail to feedback@studio.example\nThanks for playing and I hope you'll enjoy this!!\n           --- Alex");
            }

            // Visible modifiers are reset before StartNewDay(true) runs the first turn.
            I.resourcesPoolGui.ResetVisibleModifiers();

            // So the dwellings start to produce on the first turn
            StartNewDay(true);
            // And then the first Starting Date is triggered by the interface

            bool estq = true;

            // The tutorial scene skips the start message, the contextual tutorial and the forced
            // first placement.
            if (Config.IN_TUTORIAL_SCENE)
            {
                estq = false;
            }

            if (estq)
            {
                ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_game_start"), "phase_day");



                // The Start1 tutorial shows only if the profile did not skip tutorials, and the
                // section is marked completed either way.
                if (TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME
                    && !tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Start1))
                {
                    TutorialInstance
                    firstInstructionStart = tutorialController.GetInstance("tutorial_intro_start");
                    if (!I.PlayerProfileData.saveData.tutorialSkipped)
                    {
                        tutorialController.ForceShow(firstInstructionStart);
                        while (tutorialController.IsEnabled())
                        {
                            yield return null;
                        }
                    }

                    tutorialController.SetSectionCompleted(TutorialController.TutorialSection.Start1);
                }

                // From here until the dwelling is placed, passing the turn and saving on quit are
                // blocked.
                isPerformingFirstPlacement = true;
                

                if (TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME
                    && !tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Start2))
                {
                   
                    if (!I.PlayerProfileData.saveData.tutorialSkipped)
                    {
                        TutorialInstance
                            firstInstruction = tutorialController.GetInstance("tutorial_intro_building_placed");
                        tutorialController.ForceShow(firstInstruction);
                    }
                }

                if (FIRST_PLACEMENT_ZOOMOUT)
                    yield return CameraZoomer.I.ZoomOutCO();
                // The player must place the research randomizer's starting dwelling before the
                // intro continues.
                yield return PerformForcedPlacementCO(researchRandomizer.StartingDwelling);
                isPerformingFirstPlacement = false;

                I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.StoryStarted);

                // Start2 is completed only after its tutorial closes, and the profile's first game
                // is then marked as passed.
                if (TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME
                    && !tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Start2))
                {
                    while (tutorialController.IsEnabled())
                    {
                        yield return null;
                    }
                    tutorialController.SetSectionCompleted(TutorialController.TutorialSection.Start2);
                    I.PlayerProfileData.SetFirstGamePassed();
                }


                // Front menus are force-hidden with animation but the resource pool is kept, so
                // the final intro message shows over the resources.
                HideFrontMenus(true, true, false, true);
                                     
                if (!Config.IN_TUTORIAL_CONTEXTUAL)
                {
                    yield return GameCutscenesHandler.ShowCutMessage(GameCutscenesHandler.CutTarget.None, "gameintro_end", false, 0, AnimChoice.NONE);
                }

                // Shown with resetAutoBlock true, so any auto-block left from the intro is
                // cleared.
                ShowFrontMenus(true);
            }
        }

        if(DConfig.I.autoHideAllUI)
        {
            HideAllUIForCutscenes();
        }

        // Runs for both loaded and new games: pending unlocks and instructions are shown, then the
        // demo end check.
        yield return passTurnController.ShowPendingUnlocksAndInstructionsCO();
        yield return I.passTurnController.CheckEndDemo();
    }

    public IEnumerator PerformForcedPlacementCO(BuildingDefinition bDef)
    {
        // Enters building choice with the given definition pre-selected and no focused terrain.
        BuildingPlacementHandler.EnterPhaseChoosingBuilding();
        BuildingPlacementHandler.SelectBuilding(bDef, true);
        BuildingPlacementHandler.Focus(null);
        // Controller input needs an explicit refresh after the building choice; other input
        // systems do not.
        if (StaticInput.CurrentInputSystem == InputSystem.Controller)
        {
            BuildingPlacementHandler.RefreshPostBuildingChoice();
        }
        // Returns once the placement handler reports that it is no longer building.
        while (BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            yield return null;
        }
    }



    private void ShowStartGameGui()
    {
        // Manual control is enabled and every front menu unlocked, then they are either locked or
        // shown.
        EnableManualFrontMenus();
        ResetFrontMenuLockingToFalse();

        // In any tutorial mode, the front menus stay locked and hidden until Start1 is completed.
        if (Config.IN_TUTORIAL_ANY && !tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Start1))
        {
            LockFrontMenus();
        }
        else
        {
            ShowFrontMenus();
        }


        mapController.HideAllInfoAndTraits();

        // For new games the log and the mid-bottom area start hidden.
        if (!HasJustLoadedData())
        {
            midBottomUIArea.SetPhaseHidden(true);
            gameLogGUI.SetPhaseHidden(true);
        }
    }

    public void StartNewDay(bool firstTurn = false)
    {
        // Runs every turn, including the first one from the intro, and sets STARTING_DAY with
        // DayTime.Turn.
        gamePhase = GamePhase.STARTING_DAY;
        dayTime = DayTime.Turn;
        if (VERBOSE)
        {
            Debug.Log($"Game phase:{gamePhase}");
        }

        audioController.FadeOut("music_event_arrival", SfxType.Jingle);
        audioController.FadeOut("flow_night", SfxType.Jingle);
        audioController.Play("flow_turn_start", 0, 0, false, false, 1, false, SfxType.Jingle, false);

        // Advances the day by one, which also updates the year controller and the day display.
        SetDay(CurrentDay + 1);

        // Each debug jump flag clears itself and aims two turns before the earliest unpassed
        // prediction of its kind. Example: earliest matching prediction at turn 30 gives
        // forcedJumpDay 28.
        if (TConfig.I.JumpToNextEventNextTurn)
        {
            TConfig.I.JumpToNextEventNextTurn = false;
            TConfig.I.forcedJumpDay = eventController.nextPredictionsList.Where(x => !x.IsPassed()).MinBy(x => x.PredictedArrivalTurn).PredictedArrivalTurn-2;
            TConfig.I.JumpToThisDayNextTurn = true;

        }

        if (TConfig.I.JumpToNextSeasonNextTurn)
        {
            TConfig.I.JumpToNextSeasonNextTurn = false;
            TConfig.I.forcedJumpDay = eventController.nextPredictionsList.Where(x => x.nature == EventNature.Season && !x.IsPassed()).MinBy(x => x.PredictedArrivalTurn).PredictedArrivalTurn - 2;
            TConfig.I.JumpToThisDayNextTurn = true;
        }

        if (TConfig.I.JumpToNextBossNextTurn)
        {
            TConfig.I.JumpToNextBossNextTurn = false;
            TConfig.I.forcedJumpDay = eventController.nextPredictionsList.Where(x => x.Boss && !x.IsPassed()).MinBy(x => x.PredictedArrivalTurn).PredictedArrivalTurn - 2;
            TConfig.I.JumpToThisDayNextTurn = true;
        }

        if (TConfig.I.JumpToNextBossOrMidBossNextTurn)
        {
            TConfig.I.JumpToNextBossOrMidBossNextTurn = false;
            TConfig.I.forcedJumpDay = eventController.nextPredictionsList.Where(x => x.Boss && !x.IsPassed()).MinBy(x => x.PredictedArrivalTurn).PredictedArrivalTurn - 2;
            
            // Example: current day 5, earliest boss at turn 30 gives 28; 28 - 5 = 23 is 10 or
            // more, so the target becomes 17.
            if(TConfig.I.forcedJumpDay-CurrentDay>=10)
            {
                TConfig.I.forcedJumpDay -= 11;
            }

            TConfig.I.JumpToThisDayNextTurn = true;
        }

        if (TConfig.I.JumpToNextSeasonOrBossNextTurn)
        {
            TConfig.I.JumpToNextSeasonOrBossNextTurn = false;
            TConfig.I.forcedJumpDay = eventController.nextPredictionsList.Where(x => (x.Boss || x.nature == EventNature.Season) && !x.IsPassed()).MinBy(x => x.PredictedArrivalTurn).PredictedArrivalTurn - 2;
            TConfig.I.JumpToThisDayNextTurn = true;
        }

        if (TConfig.I.JumpToNextNonRiskNextTurn)
        {
            TConfig.I.JumpToNextNonRiskNextTurn = false;
            TConfig.I.forcedJumpDay = eventController.nextPredictionsList.Where(x => (x.Boss || x.nature == EventNature.Season || x.nature == EventNature.None) && !x.IsPassed()).MinBy(x => x.PredictedArrivalTurn).PredictedArrivalTurn - 2;
            TConfig.I.JumpToThisDayNextTurn = true;
        }

        if (TConfig.I.JumpToThisDayNextTurn)
        {
            // Example: day 10 jumping to 18 gives delay 8. A prediction 5 turns away gets lag -3:
            // it is passed with arrival day 15 and moved to the past lists. One 12 turns away
            // becomes 4.
            int delay = TConfig.I.forcedJumpDay - CurrentDay;
            // Iterates over a copy, because passed predictions are removed from the live list
            // inside the loop.
            foreach (EventPrediction ep in eventController.nextPredictionsList.ToArray())
            {
                int lag = ep.saveData.turnsBeforeArrival - delay;

                if(lag<=0 && !ep.IsPassed())
                {
                    // we pass it
                    ep.dayOfArrival = CurrentDay + ep.saveData.turnsBeforeArrival;
                    ep.SetPassed();
                    ep.SetFulfilled();
                    if(ep.Destiny)
                    {
                        ep.DefineDestiny();
                    }

                    // A passed prediction's event is replaced by a fallback looked up by name,
                    // chosen by whether it was a boss.
                    ep.Event = eventController.GetEventByName(ep.Boss?"Boss_Fallback_Serenity":"Fake_StubEvent");

                    eventController.pastEventsList.Add(ep.Event);
                    eventController.pastPredictionsList.Add(ep);


                    eventController.nextPredictionsList.Remove(ep);
                }
                // Every prediction gets its reduced count, including the ones just moved to the
                // past lists.
                ep.saveData.turnsBeforeArrival = lag;
            }

            TConfig.I.JumpToThisDayNextTurn = false;
            SetDay(TConfig.I.forcedJumpDay);
            // After the jump the day is set to the target and the scales are forced to a threat
            // target of 0.
            TConfig.I.ForceScalesAtThreatTarget(0);
        }

        daysGui.Show();
        researchHandler.NotifyLastDiscoveredBuildings(false);
        CreaturesResourcesHandler.UpdateResourceValues();

        resourcesPoolGui.RefreshAllModifiers();
        // Research, scales and common button UIs are re-checked before onStartNewDay fires.
        CheckGameUIToBeEnabled();

        EventExtensions.Trigger(onStartNewDay);

        // A listener of onStartNewDay can end the game; the turn logic is then skipped.
        if (gamePhase != GamePhase.END)
        {
            StartTurnLogic();
        }

        // Clears the just-loaded flag once a real new day has started, which is the point where a
        // loaded game stops counting as just loaded.
        _justLoadedData = false;
        TConfig.I.PerTurnTestGameActions();

        // Focus is cleared at the end of each new day, whichever path ran.
        BuildingPlacementHandler.Focus(null);
    }

    private void StartTurnLogic()
    {
        // The walkable grid and move library are reset before the gathering or spending phase
        // begins.
        walkableGrid.RefreshWalkableGrid();
        moveLibrary.ResetTurn();

        // With end-of-day gathering the morning phase gathers, so the turn goes straight to
        // automatic spending.
        if (Config.GATHER_RESOURCES_AT_END_OF_DAY)
        {
            StartPhaseAutomaticSpending();
        }
        else
        {
            StartPhaseGathering();
        }

        // Daily hints are checked for the new CurrentDay after the phase change above.
        I.instructionsHandler.CheckForDailyHints(CurrentDay);
    }

    public void StartPhaseGathering()
    {
        gamePhase = GamePhase.GATHERING_RESOURCES;

        if (VERBOSE)
        {
            Debug.Log($"Game phase:{gamePhase}");
        }

        // Research gathering runs before the daily resource reset and the gathering callback.
        researchHandler.StartPhaseGathering();
        scalesHandlerGUI.CheckWhetherWeNeedToShowIt();

        resourcesHandler.ResetResourcesDaily();

        EventExtensions.Trigger(onStartPhaseGathering);
        instructionsHandler.StartCheckingForInstructions();

        /* Reset plus and minus pop ups */
        resourcesPoolGui.RefreshShownKnownPopUps(false);

        ShowFrontMenusAfterNight();
        if (Config.HIDE_CURRENT_DAY_AT_NIGHT)
        {
            daysGui.Show();
        }

        // Win and loss are checked only here; once the phase is END, the gathering step below is
        // skipped.
        CheckEnd();
        if (gamePhase != GamePhase.END)
        {
            StartGatheringStep();
        }
    }

    private void StartGatheringStep()
    {
        // Runs on this behaviour, so ClearGame's StopAllCoroutines cancels a pending gathering
        // wait.
        StartCoroutine(WaitForAllResourcesToBeGatheredCO());
    }

    private IEnumerator WaitForAllResourcesToBeGatheredCO()
    {
        // Waits for the floating pop-ups and the resource pool animation, then autosaves, then
        // moves on to spending.
        yield return floatingManager.floatController.WaitForAllPopUpsToArriveCO();
        while (resourcesPoolGui.IsMoving)
        {
            yield return null;
        }
        yield return TrySaveAsyncAtTurnStart();
        StartPhaseAutomaticSpending();
    }


    public void StartPhaseAutomaticSpending()
    {
        gamePhase = GamePhase.AUTOMATIC_SPENDING_RESOURCES;

        if (VERBOSE)
        {
            Debug.Log($"Game phase:{gamePhase}");
        }

        // Available actions are refreshed before the spending callback and the pip checks.
        actionsHandler.UpdateCurrentAvailableActions();

        EventExtensions.Trigger(onStartPhaseAutomaticSpending); // Need to do this after the auto spending


        // Each pip checks whether it turns unruly once the spending callback has run.
        pipsHandler.GetAllPips().ForEach(x => x.CheckUnruly());



        // Automatic spending ends by entering PLAY_TIME directly, in the same frame.
        StartPhasePlayTime();
    }

    private IEnumerator TrySaveAsyncAtTurnStart()
    {
        if (GConfig.I.autoSaveEachTurn)
        {
            // Example: with DayOffsetForGameStart 1, the day-1 start is turn 0 and is not saved;
            // saving starts at day 2.
            if (FirstTurnPassed())
            {
                yield return TryToSaveGameCO(true);
            }
        }
    }

    public void StartPhasePlayTime()
    {
        // Entering play time refreshes the building buttons, checks achievements and steps the day
        // statistics.
        gamePhase = GamePhase.PLAY_TIME;
        dayTime = DayTime.Turn;
        buildingViewer.RefreshButtons();

        achievementsHandler.CheckAchievements();

        statisticsHandler.StepDay(CurrentDay);
    }

    public void StartPhasePreDay()
    {
        // Only fires the callback; no phase change happens here.
        EventExtensions.Trigger(onStartPhasePreDay);
    }

    private void EndTurn()
    {
        // The new-game marker is cleared, menus are hidden for the night, the pass-turn controller
        // takes over, and input focus stops last.
        gamePhase = GamePhase.END_TURN;
        _justStartedNewGame = false;
        HideFrontMenusBeforeNight();
        passTurnController.PassTurn();
        EventExtensions.Trigger(onStartPhaseEndTurn);

        StaticInput.StopAllFocus();
    }

    public void StartPhaseMorning()
    {
        // With end-of-day gathering configured, the morning starts the gathering phase.
        gamePhase = GamePhase.DAY_TIME;
        dayTime = DayTime.Morning;

        if (Config.GATHER_RESOURCES_AT_END_OF_DAY)
        {
            StartPhaseGathering();
        }

        EventExtensions.Trigger(onStartPhaseMorning);

        scalesHandlerGUI.RefreshThreatValues(true, false);
    }

    public void StartAfternoon(bool eventsAreIncoming)
    {
        dayTime = DayTime.Afternoon;

        // When events are coming, the scales UI is kept visible while the rest hides.
        HideFrontMenusAtNight(eventsAreIncoming);

        EventExtensions.Trigger(onStartAfternoon);
    }

    public void StartPhaseNightTime()
    {
        gamePhase = GamePhase.NIGHT_TIME;
        dayTime = DayTime.Night;
        Debug.LogIf(VERBOSE, $"Game phase: {gamePhase}");
        // Night hides the front menus without keeping the scales UI.
        HideFrontMenusAtNight(false);

        EventExtensions.Trigger(onStartNight);
    }

    /// <summary>
    /// Passing a turn goes through a chain of guards; the method returns early whenever one of them
    /// catches the request.
    /// </summary>
    public void ActionGoToNextDay(bool hasConfirmed = false)
    {
        if(isPerformingFirstPlacement)
        {
            return;
        }

        // During an in-game tutorial that does not end the turn, the press only skips the
        // tutorial.
        if (GConfig.I.enableTutorialInGame && tutorialController.IsCurrentlyShowing() && !tutorialController.CurrentTutorialInstance.isTurnEnding)
        {
            tutorialController.ActionSkipTutorial();
            return;
        }

        if (IsPlayTime())
        {
            if (InputEnabler.Instance.CanInteractInGame || Config.IN_TUTORIAL_SCENE)
            {
                if (!instructionsHandler.WeNeedToWaitForInstructions())
                {
                    // The camera zoom resets on pass turn unless debug, zoomed-in gameplay or the
                    // option prevents it.
                    if (!DConfig.I.disableAutoZoomOutOnPassTurn && !OConfig.Instance.allowZoomedInGameplay && OConfig.Instance.NewZoomOutOnPassTurn)
                    {
                        cameraZoomer.ManualResetZoom();
                    }



                    // If research should be chosen and confirmation is on, the research tree opens
                    // instead of passing the turn.
                    if (researchHandler.ShouldResearchSomething() && !hasConfirmed && GConfig.I.researchPassTurnConfirmation)
                    {
                        // We can make it manually
                        researchTree.ShowTree();
                        return;
                    }

                    // The first pass with idle default workers pulses them and shows the confirm
                    // panel; the shared alreadyTriedOnce flag lets the next press pass.
                    if (!confirmNextTurnPanel.IsPhase(HidingMenuHandler.HidingMenuPhase.SHOWN))
                    {
                        if ((!UnityEngine.Application.isEditor || !TConfig.I.ignorePassTurnSuggestions))
                        {
                            if (ShouldSuggestToNotPassTurn_Workers() && !hasConfirmed && !alreadyTriedOnce)
                            {
                                alreadyTriedOnce = true;
                                ActionsUi.PulseAvailableWorkers();
                                confirmNextTurnPanel.SetPhaseShown(false);
                                return;
                            }
                        }
                    }


                    // The hunger warning shares alreadyTriedOnce, so after the workers warning the
                    // next press skips this check as well.
                    if (!confirmNextTurnPanel.IsPhase(HidingMenuHandler.HidingMenuPhase.SHOWN))
                    {
                        if ((!UnityEngine.Application.isEditor || !TConfig.I.ignorePassTurnSuggestions))
                        {
                            if (ShouldSuggestToNotPassTurn_Hungry() && !hasConfirmed && !alreadyTriedOnce)
                            {
                                alreadyTriedOnce = true;
                                ActionsUi.PulseHungryPips();
                                confirmNextTurnPanel.SetPhaseShown(false);
                                return;
                            }
                        }
                    }

                    // Cleared once the turn actually passes, so the next turn can warn again.
                    alreadyTriedOnce = false;

                    // Controller input starts a timed pass-turn delay (only when its timer is 0),
                    // while other input passes the turn at once.
                    if (StaticInput.CurrentInputSystem == InputSystem.Controller)
                    {
                        if (I.dayTimeAnimation.passTurnTimer == 0)
                        {
                            I.dayTimeAnimation.StartPassTurnDelay();
                        }
                    }
                    else
                    {
                        GoToNextDay();
                    }
                }
            }
        }
    }

    public bool ShouldSuggestToNotPassTurn_Workers()
    {
        /* if we are in the instruction phase */
        if (tutorialController.IsCurrentlyShowing())
        {
            return false;
        }

        // Needs both the option and the game config enabled, and at least one available action for
        // the default pip class.
        return OConfig.Instance.confirmPassTurnOnWorkers &&
                GConfig.I.workersPassTurnConfirmation &&
                actionsHandler.HasAvailableActions(I.pipsHandler.defaultClassDef);
    }

    public bool ShouldSuggestToNotPassTurn_Hungry()
    {
        /* if we are in the instruction phase */
        if (tutorialController.IsCurrentlyShowing())
        {
            return false;
        }

        // Counts by enumerating, since GetAllHungryPips is only iterated here; any hungry pip is
        // enough to warn.
        int nHungry = 0;
        foreach (Pipo p in I.pipsHandler.GetAllHungryPips())
        {
            nHungry++;
        }

        return OConfig.Instance.confirmPassTurnOnHunger &&
               GConfig.I.hungerPassTurnConfirmation &&
               nHungry > 0;
    }

    public void ForceGoToNextDay()
    {
        Debug.LogWarning("WE ARE FORCING TO GO TO THE NEXT DAY! DO NOT ALLOW THIS IN-LEVEL!");
        // Skips every guard of ActionGoToNextDay, but GoToNextDay still acts only in PREPARATION
        // or PLAY_TIME.
        GoToNextDay();
    }
    public void GoToNextDay()
    {
        // Every phase other than PREPARATION and PLAY_TIME ignores the request.
        switch (gamePhase)
        {
            case GamePhase.PREPARATION:
            case GamePhase.PLAY_TIME:
                EndTurn();
                break;
        }
    }

    public bool FirstTurnPassed()
    {
        return CurrentTurn > 0;
    }

    public bool ThisIsFirstTurnAtGathering()
    {
        // True only during gathering on turn 0.
        return CurrentTurn == 0 && gamePhase == GamePhase.GATHERING_RESOURCES;
    }

    public bool WeJustStartedNewGame()
    {
        return _justStartedNewGame && !HasJustLoadedData();
    }

    public bool CanAct()
    {
        // Needs PLAY_TIME, no building position being chosen, and in-game interaction allowed.
        return IsPlayTime() &&
            !BuildingPlacementHandler.IsChoosingPosition() &&
            InputEnabler.Instance.CanInteractInGame;
    }

    public bool IsPlayTime()
    {
        return gamePhase == GamePhase.PLAY_TIME;
    }
    public bool IsAnyPassTurnTime()
    {
        return IsPassDayTime() || IsPassNightTime();
    }

    public bool IsPassWaitingTime()
    {
        // True for every phase except PLAY_TIME, STARTING_DAY and INTRO, including END and
        // CUTSCENE.
        return !IsPlayTime() && !IsStartTurnTime() && gamePhase != GamePhase.INTRO;
    }

    public bool IsPassDayTime()
    {
        return gamePhase == GamePhase.DAY_TIME;
    }

    public bool IsPassNightTime()
    {
        return gamePhase == GamePhase.NIGHT_TIME;
    }

    public bool IsStartTurnTime()
    {
        return gamePhase == GamePhase.STARTING_DAY;
    }

    public bool GameIsStarted()
    {
        return gamePhase != GamePhase.INTRO;
    }

    public bool GameIsPlaying()
    {
        // Unlike GameIsStarted, this is also false once the game reached END.
        return gamePhase != GamePhase.INTRO && gamePhase != GamePhase.END;
    }

    public bool IsShowingEvents()
    {
        return passTurnController.IsShowingEvents();
    }

    public void SetDay(int newCurrentDay, bool skipPredictions = false)
    {
        // CurrentDay is static, and the year controller and day display are updated from it in
        // this order.
        CurrentDay = newCurrentDay;
        yearController.SetDay(CurrentDay, skipPredictions);
        daysGui.SetDay(CurrentDay);

        Debug.Log($"Current day: {CurrentDay}");

        // Rich presence shows the elder, day and difficulty only once the platform manager is
        // initialised.
        if (PlatformManager.Initialized)
        {
            string elderName = elderDefinitionHandler.GetCurrentElderDefinition().GetPrettyName(true);
            PlatformManager.Instance.SetInGameRichPresence(elderName, CurrentDay, difficultyHandler.DifficultyLocalized);
        }
    }

    public void ShowMessage(string text, bool forceClear = false, Action callback = null)
    {
        // Queued on the message stack; forceClear and callback are passed through unchanged.
        messageStack.Add(text, forceClear, callback);
    }

    public bool IsGameWon()
    {
        return gameResult.resultType == GameResultType.won;
    }

    public bool LoseCondition()
    {
        // Lost when no alive adult pips remain, unless TConfig's CannotLose is set.
        return (creaturesHandler.HasNoAliveAdultPips() && !TConfig.I.CannotLose);
    }

    private void CheckEnd()
    {
        // Once a game has ended, later gathering phases no longer check it.
        if (saveData.gameEnded)
        {
            return;
        }

        // We have to lose
        // 1 - Not enough pipos
        bool loseCondition = LoseCondition();
        // Losing takes precedence: the win checks below run only when the lose condition is false.
        if (loseCondition)
        {
            LoseGame();
        }

        // 2 - Complete the apocalypse
        // We have to win
        if (!loseCondition)
        {
            if (eventController.ApocalypseIsFinished())
            {
                // The doomsday mechanic unlock is started as a separate coroutine and not awaited
                // before WinGame.
                StartCoroutine(unlocksHandler.UnlockMechanicAndItsDefs("doomsdaytower"));
                WinGame();
            }

            // The elder with ElderID.Santa wins on reaching day 100.
            if (I.IsCurrent(ElderID.Santa) && CurrentDay >= 100)
            {
                // We're using huge doomsday techs in SantaMode and hence not using the apocalypse methods
                if (!loseCondition)
                {
                    WinGame();
                }
            }
        }
    }

    private void WinGame()
    {
        // Statistics and achievements are recorded and the village dances before the end-game
        // coroutine starts; the per-elder achievements follow it.
        statisticsHandler.Increment(StatisticType.N_GAMES_WON);
        achievementsHandler.CheckAchievements(true);
        WholeVillage_Dance();
        EndGame(GameResultType.won);

        if (elderDefinitionHandler.IsCurrent(ElderID.Matus))
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_Matus);
        }
        if (elderDefinitionHandler.IsCurrent(ElderID.Captain))
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_Captain);
        }
        if (elderDefinitionHandler.IsCurrent(ElderID.Shaman))
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_Shaman);
        }
        if (elderDefinitionHandler.IsCurrent(ElderID.Random))
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_Randolph);
        }
        if (elderDefinitionHandler.IsCurrent(ElderID.Santa))
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_Santa);
        }
        if (elderDefinitionHandler.IsCurrent(ElderID.China))
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_China);
        }

        // A win with no lost events earns its own achievement.
        if (!saveData.lostAtLeastOneEvent)
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_NoLostEvents);
        }

        // Checks alive pips for a VIP whose definition is named VIP_Idiot.
        if (pipsHandler.GetAllAlivePips_NoAlloc().Any(x => x.IsVip && x.VipDefinition.name == "VIP_Idiot"))
        {
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Win_Idiot);
        }
    }

    private void LoseGame()
    {
        EndGame(GameResultType.lost);
    }
    public void EndGame(GameResultType resultType)
    {
        // The end flow runs as a coroutine through CallCO.
        this.CallCO(EndGameCO(resultType));
    }

    public IEnumerator EndGameCO(GameResultType resultType)
    {
        // Losses record the lose achievement and statistic before the phase changes.
        if (resultType == GameResultType.lost)
        {
            
            achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.LoseGame);
            statisticsHandler.Increment(StatisticType.N_GAMES_LOST);
        }

        gameResult.resultType = resultType;
        // The phase becomes END and saveData records ended and won, so CheckEnd and
        // GratitiousEndGame stop acting.
        gamePhase = GamePhase.END;
        saveData.gameEnded = true;
        saveData.gameWon = (gameResult.resultType == GameResultType.won);


        // Mastery moves up only on a non-demo win at HARD or higher, compared by enum value.
        // Example: reached 0, game mastery 0, HARD: unlock shown, hint unlocked, reached becomes
        // 1. Later, reached 1 and game mastery 1 need VERYHARD.
        if(saveData.gameWon && !GConfig.I.demoEnabled && (int)difficultyHandler.GetCurrentDifficultyChoice() >= (int)DifficultyChoice.HARD)
        {
            int currentMastery = elderDefinitionHandler.AdditionalSavedDataForCurrent.reachedMasteryLevel;
            // let's use current max
            if (currentMastery < DifficultyHandler.MAX_MASTERY)
            {
                if (playerGameDetails.saveData.masteryLevel == currentMastery)
                {
                    if(difficultyHandler.GetCurrentDifficultyChoice() == DifficultyChoice.VERYHARD ||
                        playerGameDetails.saveData.masteryLevel == 0) // we encounter mastery the first time
                    {
                        unlockMessage.EnqueueAndShowUnlock(elder.ElderDef, UnlockMessageType.Mastery);



                        if (playerGameDetails.saveData.masteryLevel==0)
                        {
                            instructionsHandler.UnlockHint("Mastery", false);
                        }

                        yield return unlockMessage.ShowQueueCO(true);
                        yield return instructionsHandler.ShowCurrentHintsCO();
                        elderDefinitionHandler.AdditionalSavedDataForCurrent.reachedMasteryLevel++;
                    }
                }
            }
        }




        // A loss saves the profile, shows the lost message and plays the losing cutscene; a win
        // counts a won story before saving the profile.
        if (gameResult.resultType == GameResultType.lost)
        {
            RegisterElderAttempt(false);
            yield return PlayerProfileData.SaveStateCO();

            ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_game_lost"), "destroy");
            yield return GameCutscenesHandler.CutsceneLosingGameCO();
        }
        else
        {
            RegisterElderAttempt(true);
            PlayerProfileData.saveData.nWonStories++;
            yield return PlayerProfileData.SaveStateCO();
        }

        // Creatures, events and statistics end their game before the front menus are force-hidden.
        creaturesHandler.EndGame();
        eventController.EndGame();
        statisticsHandler.EndGame();

        HideFrontMenus(true);

        // Only losses wait the configured highscore delay.
        if (resultType == GameResultType.lost)
        {
            yield return new WaitForSeconds(GConfig.I.lostGameWaitTime_Highscore);
        }


        eventGui.PlaceOutOfSight();

        // Called with fromMenu false, so the delete flow runs in its end-of-game mode.
        yield return DeleteGameCO(false);

    }

    private void RegisterElderAttempt(bool win)
    {
    }

    public IEnumerator ShowUnlockAndHintsQueues()
    {
        // Shows queued unlocks first, then the current hints.
        yield return unlockMessage.ShowQueueCO(true);
        yield return instructionsHandler.ShowCurrentHintsCO();
    }

    private void ShowYouLoseMessage()
    {
        eventGui.ShowYouLoseMessage();
    }

    private void ShowYouWinMessage()
    {
        eventGui.ShowYouWinMessage();
    }

    public void DeleteGame(bool fromMenu = true)
    {
        // Starts the delete flow from a menu; fromMenu defaults to true.
        StartCoroutine(DeleteGameCO(fromMenu));
    }

    private IEnumerator DeleteGameCO(bool fromMenu)
    {
        // Handles both a game that just ended (fromMenu false) and an abandoned one (fromMenu
        // true). It picks whether to delete the save, run unlock flows and show highscores, and
        // where to return.
        bool wasTutorial = Config.IN_TUTORIAL_SCENE;
        if (wasTutorial)
        {
            tutorialController.CloseTutorial();
        }
        GConfig.I.StopTutorial();
        musicController.SetLounge(true);

        HighScore highscore = highScoreHandler.RetrieveCurrentGameScore();

        // if you click death
        bool isPostEndGame = saveData.postEndGame;

        // A won highscore abandoned from the menu counts as post-end-game, like a game already
        // marked postEndGame.
        if (highscore.win == 1 & fromMenu)
        {
            isPostEndGame = true;
        }

        // The save is deleted unless the game was won and ended naturally; a natural win keeps it
        // until the continue question below.
        if (!(gameResult.resultType == GameResultType.won) | fromMenu)
        {
            yield return SaveGameData.Delete();
        }

        // Unlocking random mechanics if we haven't and we are in story mode
        if (!wasTutorial && !isPostEndGame)
        {
            // Shows pending hints and unlocks
            if (HighscoresScreen.VERBOSE_END_FLOW)
            {
                Debug.Log("[End] End game unlock flow");
            }
            yield return endGameUnlockMenu.UnlockFlowCO(highscore);
        }


        // Parsed as !fromMenu && (wasTutorial | isPostEndGame): a naturally ended tutorial or
        // post-end-game run goes straight back to the slot screen.
        if (!fromMenu && wasTutorial | isPostEndGame)
        {
            ReturnToMain(false, true);
            yield break;
        }

        if (HighscoresScreen.VERBOSE_END_FLOW)
        {
            Debug.Log("[End] Unlock end game mechanics");
        }
        yield return UnlockEndGameMechanics();

        // Highscores show only when enabled and not post-end-game; otherwise the screen's onClose
        // callback is fired directly.
        if (GConfig.I.EnableHighscores && !isPostEndGame)
        {
            if (HighscoresScreen.VERBOSE_END_FLOW)
            {
                Debug.Log("[End] EndGameAndWaitForCloseCO");
            }
            yield return highScoreHandler.EndGameAndWaitForCloseCO();
        }
        else
        {
            EventExtensions.Trigger(highScoreHandler.screen.onClose);
        }

        // A menu-started delete stops here without returning to the main screen.
        if (!fromMenu)
        {
            if (gameResult.resultType == GameResultType.won)
            {

                /* If we click No to continue, we will close all the very normal. If we click Yes, we will close it here and jump in postEndGame */
                if (!GConfig.I.demoEnabled)
                {
                    bool chooseToContinuePlaying = false;
                    // Waits for the player's answer; choosing to continue resumes the won game and
                    // ends this flow.
                    yield return confirmationMessage.PoseQuestionAndWait(LocalizationEngine.GetText("question_win_continue"),
                                                                         () => chooseToContinuePlaying = true,
                                                                         () => chooseToContinuePlaying = false);
                    if (chooseToContinuePlaying)
                    {
                        yield return ResumeGamePostWin();
                        yield break;
                    }
                }

                // Declining to continue deletes the kept save, except in the demo.
                if (!GConfig.I.demoEnabled)
                {
                    yield return SaveGameData.Delete();
                }
            }

            if (HighscoresScreen.VERBOSE_END_FLOW)
            {
                Debug.Log("[End] Return to main");
            }

            ReturnToMain(false, true);

        }

    }

    private IEnumerator UnlockEndGameMechanics()
    {
        // Pending unlocks are shown once, then again after each extra mechanic unlock so each
        // unlock is displayed.
        yield return I.passTurnController.ShowPendingUnlocksAndInstructionsCO();




        // Research randomisation unlocks once the research tutorial section is complete.
        if (I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Research))
        {
            MechanicsHandler.I.Unlock("ResearchTree_Randomization");
            yield return I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
        }

        // Two unbraced ifs: scenario events unlock only outside the demo, after the
        // first-prediction section, and past the first boss day.
        if (!GConfig.I.demoEnabled)
        if (I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted))
        {
            if (CurrentDay > I.yearController.FirstBossDay)
            {
                MechanicsHandler.I.Unlock("Events_Scenarios");
                yield return I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
            }
        }

        // The profile and statistics are saved after any unlocks.
        yield return TryToSaveProfileCO();
    }

    private void ReturnToMainNoSave()
    {
        // Returns to the slot screen without saving.
        ReturnToMain(false, true);
    }

    public void ReturnToMain(bool tryToSave = true, bool goToSlot = false)
    {

        // Pause menus close first, and the save is attempted only when requested.
        ClearPauseMenus();
        if (tryToSave)
        {
            TryToSaveAtQuit();
        }
        // Runs on cameraIntroController, so the StopAllCoroutines inside ClearGame does not stop
        // this coroutine.
        cameraIntroController.StartCoroutine(ReturnToMainCO(goToSlot));
    }

    IEnumerator ReturnToMainCO(bool goToSlot)
    {
        // clearOnly skips reseeding and terrain generation and only resets state.
        yield return ClearGame(clearOnly: true);
        
        // Closes the loading input layer before the camera moves.
        InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.LOADING);

        cameraZoomer.ResetZoom(false);

        if (goToSlot)
        {
            cameraIntroController.MoveTo_CurrentGameSlot(false, false);
        }
        else
        {
            cameraIntroController.MoveToTitle(false);
        }
    }

    public void ClearPauseMenus()
    {
        pauseMenu.CloseMessage(false);

    }

    public IEnumerator ResumeGamePostWin()
    {
        // Marks post-end-game so later end flows skip unlocks and highscores.
        saveData.postEndGame = true;
        eventController.ClearCurrentEvents();
        CameraZoomer.I.ResetZoom(false);

        // The existing note explains the layer; the two-second wait then precedes the
        // post-end-game cutscene.
        InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.LOADING); // this was closed at end game
        yield return new WaitForSeconds(2f);
        yield return I.GameCutscenesHandler.PostEndGameCO();
        // Resets the current day without advancing it, which refreshes the year controller and day
        // display.
        SetDay(CurrentDay);
        scalesHandlerGUI.CheckEnabling();
        ShowFrontMenus();

        // Resumes at the resource wait, which then runs automatic spending and play time, and a
        // save is taken straight away.
        StartGatheringStep();
        TryToSaveGame();

        I.musicController.PlayRandomGame();
    }

    public IEnumerator CheckGameUIToBeEnabledCO()
    {
        // Same checks as CheckGameUIToBeEnabled, but the research bar check is awaited.
        yield return researchBarGUI.CheckEnablingCO();

        scalesHandlerGUI.CheckEnabling();

        (commonButtonsMenu as CommonButtonsMenu).CheckEnabling();
    }

    private void CheckGameUIToBeEnabled()
    {
        researchBarGUI.CheckEnabling();

        scalesHandlerGUI.CheckEnabling();

        (commonButtonsMenu as CommonButtonsMenu).CheckEnabling();
    }

    public void ResetAutoBlock()
    {
        // Clears auto-block on the same menus IterateFrontMenus yields; research is included only
        // when enabled.
        resourcesPoolGui.ResetAutoBlock();
        ActionsUi.ResetAutoBlock();
        ActionsUi_Left.ResetAutoBlock();
        if (GConfig.I.EnabledResearch)
        {
            researchBarGUI.ResetAutoBlock();
        }
        confirmNextTurnPanel.ResetAutoBlock();
        dayTimeAnimation.ResetAutoBlock();
        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            h.ResetAutoBlock();
        }
    }
    public void ShowFrontMenus(bool resetAutoBlock = false)
    {
        // Also shows the always-active group. The confirm panel is not hinted here, and menus that
        // report disabled are skipped.
        ShowAlwaysActiveMenus();

        CheckGameUIToBeEnabled();


        if (resourcesPoolGui.IsEnabled())
        {
            resourcesPoolGui.SetPhaseHinted(resetAutoBlock, false);
        }

        ActionsUi.SetPhaseHinted(resetAutoBlock, false);
        ActionsUi_Left.SetPhaseHinted(resetAutoBlock, false);

        if (GConfig.I.EnabledResearch && researchBarGUI.IsEnabled())
        {
            researchBarGUI.SetPhaseHinted(resetAutoBlock, false);
        }


        dayTimeAnimation.SetPhaseHinted(resetAutoBlock, false);
        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            if (h.IsEnabled())
            {
                h.SetPhaseHinted(resetAutoBlock, false);
            }
        }

        EnableManualFrontMenus();
    }

    public IEnumerable<HidingMenuHandler> IterateFrontMenus()
    {
        yield return resourcesPoolGui;
        yield return ActionsUi;
        yield return ActionsUi_Left;
        if (GConfig.I.EnabledResearch)
        {
            yield return researchBarGUI;
        }
        yield return confirmNextTurnPanel;
        yield return dayTimeAnimation;
        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            yield return h;
        }
    }

    public void ResetFrontMenuLockingToFalse()
    {
        foreach (HidingMenuHandler h in IterateFrontMenus())
        {
            h.Unlock();
        }
    }

    /// <summary>
    /// Locking hides the menus as well; UnlockFrontMenus shows them again.
    /// </summary>
    public void LockFrontMenus()
    {
        foreach (HidingMenuHandler h in IterateFrontMenus())
        {
            h.Lock();
        }
        HideFrontMenus();
    }

    public void UnlockFrontMenus()
    {
        foreach (HidingMenuHandler h in IterateFrontMenus())
        {
            h.Unlock();
        }
        ShowFrontMenus();
    }

    /// <summary>
    /// The keep flags leave the resource pool, the research bar or the scales UI untouched;
    /// keepEvents works by skipping scalesHandlerGUI.
    /// </summary>
    public void HideFrontMenus(bool forceHidden = false, bool performAnimations = true, bool autoBlock = false, bool keepResources = false, bool keepEvents = false, bool keepResearch = false)
    {
        if (!keepResources)
        {
            resourcesPoolGui.SetPhaseHidden(forceHidden, performAnimations, false, autoBlock);
        }
        ActionsUi.SetPhaseHidden(forceHidden, performAnimations, false, autoBlock);
        ActionsUi_Left.SetPhaseHidden(forceHidden, performAnimations, false, autoBlock);

        if (!keepResearch)
        {
            if (GConfig.I.EnabledResearch)
            {
                researchBarGUI.SetPhaseHidden(forceHidden, performAnimations, false, autoBlock);
            }
        }

        confirmNextTurnPanel.SetPhaseHidden(forceHidden, performAnimations, false, autoBlock);
        dayTimeAnimation.SetPhaseHidden(forceHidden, performAnimations, false, autoBlock);
        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            if (!keepEvents || (h != scalesHandlerGUI))
            {
                h.SetPhaseHidden(forceHidden, performAnimations, false, autoBlock);
            }
        }
    }

    /// <summary>
    /// Enables manual control on the same set of menus IterateFrontMenus yields.
    /// </summary>
    private void EnableManualFrontMenus()
    {
        resourcesPoolGui.EnableManualControl();
        ActionsUi.EnableManualControl();
        ActionsUi_Left.EnableManualControl();
        if (GConfig.I.EnabledResearch)
        {
            researchBarGUI.EnableManualControl();
        }
        confirmNextTurnPanel.EnableManualControl();
        dayTimeAnimation.EnableManualControl();
        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            h.EnableManualControl();
        }
    }

    public void ResetManualControl()
    {
        EnableManualFrontMenus();
    }

    private void ShowFrontMenusAfterNight()
    {
        // The resource pool is hinted again only when the night-hiding option is on; in-game menus
        // are hinted only if enabled.
        if (Config.HIDE_RESOURCE_POOL_DURING_NIGHT)
        {
            resourcesPoolGui.SetPhaseHinted();
        }
        ActionsUi.SetPhaseHinted();
        ActionsUi_Left.SetPhaseHinted();
        if (Config.HIDE_CURRENT_DAY_AT_NIGHT)
        {
            daysGui.Show();
        }

        if (GConfig.I.EnabledResearch && researchBarGUI.IsEnabled())
        {
            researchBarGUI.SetPhaseHinted();
        }
        dayTimeAnimation.SetPhaseHinted();
        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            if (h.IsEnabled())
            {
                h.SetPhaseHinted();
            }
        }

        ResetManualControl();
    }

    /// <summary>
    /// When production runs during pass turn, or the pool is not hidden at night, the pool and
    /// scales are shown instead. The scales UI is left out of the in-game loop below, so it stays
    /// as set here.
    /// </summary>
    private void HideFrontMenusBeforeNight()
    {
        if (!Config.PRODUCTION_DURING_PASS_TURN && Config.HIDE_RESOURCE_POOL_DURING_NIGHT)
        {
            resourcesPoolGui.SetPhaseHidden(false);
        }
        else
        {
            resourcesPoolGui.SetPhaseShown(false);
            scalesHandlerGUI.SetPhaseShown(false);
        }

        ActionsUi.SetPhaseHidden();
        ActionsUi_Left.SetPhaseHidden();
        if (Config.HIDE_CURRENT_DAY_AT_NIGHT)
        {
            daysGui.Hide();
        }
        if (!Config.PRODUCTION_DURING_PASS_TURN)
        {
            if (GConfig.I.EnabledResearch)
            {
                researchBarGUI.SetPhaseHidden(false);
            }
        }
        confirmNextTurnPanel.SetPhaseHidden(false);
        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            if (h != scalesHandlerGUI)
            {
                h.SetPhaseHidden(false);
            }
        }
    }

    private void HideFrontMenusAtNight(bool eventsAreaIncoming)
    {
        // With eventsAreaIncoming true the scales UI stays up; the research bar hides whenever
        // research is enabled.
        if (Config.HIDE_RESOURCE_POOL_DURING_NIGHT)
        {
            resourcesPoolGui.SetPhaseHidden(false);
        }

        ActionsUi.SetPhaseHidden();
        ActionsUi_Left.SetPhaseHidden();
        if (Config.HIDE_CURRENT_DAY_AT_NIGHT)
        {
            daysGui.Hide();
        }
        if (GConfig.I.EnabledResearch)
        {
            researchBarGUI.SetPhaseHidden(false);
        }
        confirmNextTurnPanel.SetPhaseHidden(false);

        foreach (HidingMenuHandler h in ingameHidingMenus)
        {
            if (!eventsAreaIncoming || h != scalesHandlerGUI)
            {
                h.SetPhaseHidden(false);
            }
        }
    }

    public void OnApplicationQuit()
    {
        // Saves on quit only during PLAY_TIME after the game started; analytics get the quit call
        // only in that case.
        if (!GameIsStarted())
        {
            return;
        }

        if (!IsPlayTime())
        {
            return;
        }

        TryToSaveAtQuit();

        AnalyticsHelper.I.OnQuit();
    }

    public void TryToSaveAtQuit()
    {
        // Each guard returns silently: autosave off, outside PLAY_TIME, during the first
        // placement, or before the first turn passed.
        if (!GConfig.I.autoSaveAtQuit)
        {
            return;
        }

        if (!IsPlayTime())
        {
            return;
        }

        if(isPerformingFirstPlacement)
        {
            return;
        }

        if (!FirstTurnPassed())
        {
            return;
        }

        TryToSaveGame();
    }

    /// <summary>
    /// Synchronous save. Game data, history and statistics are written only for a started game
    /// outside the tutorial scene; the profile and statistics are saved in every case.
    /// </summary>
    public void TryToSaveGame(bool isStartTurn=false)
    {
        savingAtStartTurn = isStartTurn;
        StopWatchHelper.StartWatch("GameController TryToSave");
        // Save profile (couldn't do that at the end of a day)
        if (GameIsStarted() && !Config.IN_TUTORIAL_SCENE)
        {
            // Game, options and stats are pointed at the profile's slot without loading, so all
            // files of a run land in the same slot.
            saveSystemGame.ForceSlotNoLoad(saveSystemProfile.SaveSlot);
            saveSystemOptions.ForceSlotNoLoad(saveSystemProfile.SaveSlot);
            saveSystemStats.ForceSlotNoLoad(saveSystemProfile.SaveSlot);

            if (IsPlayTime())
            {
                // During play time, reserved food is cleaned before saving and refreshed after.
                buildingsHandler.CleanReservedFood();
            }

            SaveGameData.Save(this, true, false);

            // Example: on day 20 a named backup starting backup_turn_20_ is written; day 0 matches
            // as well.
            if ((CurrentDay % 10) == 0)
            {
                SaveGameData.SaveNamedGame($"backup_turn_{CurrentDay}_");
            }

            HistoryHelper.I.SaveHistory();

            // START SET DATA IN SAVE SYSTEM - Note that this is before the Apply to savesystem modifications!
            saveSystemGame.Save();

            statisticsHandler.SaveStatistics(StatisticScope.Turn);
            highScoreHandler.SaveGameProgress();

            if (IsPlayTime())
            {
                buildingsHandler.RefreshFood();
            }
        }
        TryToSaveProfile();
        StopWatchHelper.StopWatch("GameController TryToSave");
        savingAtStartTurn = false;
    }

    public IEnumerator TryToSaveGameCO(bool isStartTurn = false)
    {
        // Shows the saving text and a small loading indicator for the whole save.
        I.dayTimeAnimation.phaseTextPivot.SetActiveFast(true);
        I.dayTimeAnimation.phaseText.Text = LocalizationEngine.GetText("phase_saving");
        SmallLoadingGO.SetActiveFast(true);
        savingAtStartTurn = isStartTurn;

        StopWatchHelper.StartWatch("GameController TryToSave");
        // Save profile (couldn't do that at the end of a day)
        if (GameIsStarted() && !Config.IN_TUTORIAL_SCENE)
        {
            saveSystemGame.ForceSlotNoLoad(saveSystemProfile.SaveSlot);
            saveSystemOptions.ForceSlotNoLoad(saveSystemProfile.SaveSlot);
            saveSystemStats.ForceSlotNoLoad(saveSystemProfile.SaveSlot);

            if (IsPlayTime())
            {
                buildingsHandler.CleanReservedFood();
            }

            // PreSave runs on the main thread; SaveGameData.Save then runs on a thread-pool task
            // while the coroutine polls it each frame.
            SaveGameData.PreSave();


            Task saveTask = Task.Factory.StartNew(() => SaveGameData.Save(this, true, true));

            while (!saveTask.IsCompleted)
            {
                yield return null;
            }

            // On failure the first inner exception is logged and the indicators hidden; history,
            // statistics, highscores and the profile are not saved.
            if (!saveTask.IsCompletedSuccessfully)
            {
                Debug.LogError($"Task failed or canceled: {saveTask.Exception.InnerExceptions[0]}");
                savingAtStartTurn = false;
                SmallLoadingGO.SetActiveFast(false);
                I.dayTimeAnimation.phaseTextPivot.SetActiveFast(false);
                yield break;
            }

            if ((CurrentDay % 10) == 0)
            {
                SaveGameData.SaveNamedGame($"backup_turn_{CurrentDay}_");
            }

            HistoryHelper.I.SaveHistory();



            // START SET DATA IN SAVE SYSTEM - Note that this is before the Apply to savesystem modifications!
            yield return saveSystemGame.SaveCO();

            statisticsHandler.SaveStatistics(StatisticScope.Turn);
            highScoreHandler.SaveGameProgress();

            if (IsPlayTime())
            {
                buildingsHandler.RefreshFood();
            }
        }
        yield return TryToSaveProfileCO();
        StopWatchHelper.StopWatch("GameController TryToSave");
        savingAtStartTurn = false;
        SmallLoadingGO.SetActiveFast(false);
        I.dayTimeAnimation.phaseTextPivot.SetActiveFast(false);
    }

    public void TryToSaveProfile()
    {
        // Game and global statistics are stored before the stats file is written, then the profile
        // state is saved.
        statisticsHandler.SaveStatistics(StatisticScope.Game);
        statisticsHandler.SaveStatistics(StatisticScope.Global);
        saveSystemStats.Save();
        PlayerProfileData.SaveState();
    }

    public IEnumerator TryToSaveProfileCO()
    {
        statisticsHandler.SaveStatistics(StatisticScope.Game);
        statisticsHandler.SaveStatistics(StatisticScope.Global);
        yield return saveSystemStats.SaveCO();
        yield return PlayerProfileData.SaveStateCO();
    }


    public void SetPhase(GamePhase gamePhase)
    {
        this.gamePhase = gamePhase;
    }

    public bool IsPhase(GamePhase gamePhase)
    {
        return this.gamePhase == gamePhase;
    }

    public void PauseTime(bool hideUI=false)
    {
        dayNightCycle.PauseTime(hideUI);
    }

    public void ResumeTime()
    {
        dayNightCycle.ResumeTime();
    }

    public void DeleteAllSaves()
    {
        // The same save system object is reinitialised for the local and then the options file at
        // slot 0, before every game slot is deleted.
        if(saveSystemLocal == null)
        {
            saveSystemLocal = new JSONSaveSystem();
        }
        saveSystemLocal.Initialise("local", 0, false, false);
        saveSystemLocal.Delete();
        saveSystemLocal.Initialise("options", 0, false, false);
        saveSystemLocal.Delete();

        for (int i = 0; i < Constants.NSaveSlots; i++)
        {
            DeleteSlot(i);
        }


    }

    /// <summary>
    /// Creates any missing save system, then deletes the game, options, stats and profile files of
    /// one slot; options use SETTINGS_ON_CLOUD as their cloud flag.
    /// </summary>
    public void DeleteSlot(int slot)
    {
        if (saveSystemGame == null)
        {
            saveSystemGame = new JSONSaveSystem();
        }

        if (saveSystemOptions == null)
        {
            saveSystemOptions = new JSONSaveSystem();
        }
        
        if (saveSystemStats == null)
        {
            saveSystemStats = new JSONSaveSystem();
        }
        if (saveSystemProfile == null)
        {
            saveSystemProfile = new JSONSaveSystem();
        }
        saveSystemGame.Initialise("game", slot, true, true);
        saveSystemGame.Delete();
        saveSystemOptions.Initialise("options", slot, false, SETTINGS_ON_CLOUD);
        saveSystemOptions.Delete();
        saveSystemStats.Initialise("stats", slot, true, true);
        saveSystemStats.Delete();
        saveSystemProfile.Initialise("profile", slot, true, true);
        saveSystemProfile.Delete();
    }

    void PrepareForCutscenes()
    {
        FindObjectOfType<CutsceneController>().Prepare();
    }

    public bool IsInCutscene()
    {
        return gamePhase == GamePhase.CUTSCENE;
    }

    public void WholeVillage_Dance()
    {
        // Only workable pips dance; the elder dances too.
        foreach (Pipo p in pipsHandler.GetAllWorkablePips())
        {
            p.SetAnimation(AnimChoice.Dance);
            p.SpeakShort(SpeakBalloonType.sing);
        }

        elder.SpeakShort(SpeakBalloonType.sing);
        elder.SetAnimation(AnimChoice.Dance);
    }

    public void WholeVillage_Scared()
    {
        foreach (Pipo p in pipsHandler.GetAllWorkablePips())
        {
            p.SetAnimation(AnimChoice.Scared);
            p.PlayVoiceSFX(AudioID.scared);
        }

        elder.PauseWalking();
        elder.SpeakShort(SpeakBalloonType.sad);
        elder.SetAnimation(AnimChoice.Oracle);
        // ResetPips is called by name after two seconds, so renaming it breaks this call without a
        // compile error.
        Invoke("ResetPips", 2f);
    }

    private void ResetPips()
    {
        elder.UnpauseWalking();
        // Resets every pip to idle, not only the workable ones that were scared.
        foreach (Pipo p in pipsHandler.GetAllPips())
        {
            p.SetAnimation(AnimChoice.Idle);
        }
    }

    public void HideAllUIForCutscenes()
    {
        // Each kind of UI hides only when its DConfig flag is set.
        if(DConfig.I.hideBuildingPlacement)
        {
            BuildingPlacementHandler.HideAndDeselect();
        }

        if (DConfig.I.hideFrontMenus)
        {
            HideFrontMenus(true, false);
        }

        if (DConfig.I.hideBuildingUI)
        {
            buildingsHandler.HideAllGUI();
        }

        if (DConfig.I.hideCursor)
        {
            cursorGui.HideAllGUI();
        }

        if (DConfig.I.hideTerrainUI)
        {
            mapController.GetAllInnerTerrains().ForEach(ts => ts.HideUI());
        }

    }

    public void HideAlwaysActiveMenus()
    {
        // Front menus are force-hidden through the always-active group only here and in ClearGame.
        alwaysActiveMenus.ForEach(m => m.SetPhaseHidden(true));
    }

    public void ShowAlwaysActiveMenus()
    {
        alwaysActiveMenus.ForEach(m => m.SetPhaseShown());
    }

    /// <summary>
    /// True only when the radial building menu is open and shows at least one action.
    /// </summary>
    public bool SideActionsON => buildingActionMenu.IsOpen && buildingActionMenu.nShown>0;

    public static bool Ready { get { return IRef.isSet; } }

    public void CheckAutoShowNews()
    {
        // The news icon is hidden first and shown only outside the demo, for a profile that has
        // played before, when newer news exists than the last seen.
        TitleMessagePanel.I.NewsIconGO.SetActive(false);
        if (GConfig.I.demoEnabled)
        {
            return;
        }
        int lastVersion = NewsMessage.I.GetLatestNewsVersion();
        if (PlayerProfileData.saveData.playedOnceThisProfile && 
            !shownNewsAutomatically &&
            PlayerProfileData.saveData.latestAutoNewsSeen < lastVersion)
        {
            TitleMessagePanel.I.NewsIconGO.SetActive(true);
        }
    }

    public void ShowNews()
    {
        NewsMessage.I.OpenWith();
    }

    public static ElderDefinitionHandler ElderH
    {
        // Static shortcut that requires Game.I to be set.
        get { return Game.I.elderDefinitionHandler; }
    }

    public void EnableDesaturationMode()
    {
        // Returns early if already on; otherwise refreshes every building, creature and inner
        // terrain.
        if (MaterialHelper.DESATURATED_MODE_ON)
        {
            return;
        }

        MaterialHelper.DESATURATED_MODE_ON = true;
        List<Building> buildings = I.buildingsHandler.AllBuildings();
        for (int i = 0; i < buildings.Count; i++)
        {
            buildings[i].RefreshDesaturation();
        }

        foreach (Creature c in I.creaturesHandler.GetAllCreatures())
        {
            c.RefreshDesaturation();
        }

        foreach (MapTerrain mt in I.mapController.GetAllInnerTerrains())
        {
            mt.RefreshDesaturation();
        }
    }


    public void DisableDesaturationMode()
    {
        // Turning it off also clears skipDesaturation on every building, creature and inner
        // terrain before refreshing.
        if (!MaterialHelper.DESATURATED_MODE_ON)
        {
            return;
        }

        MaterialHelper.DESATURATED_MODE_ON = false;



        List<Building> buildings = I.buildingsHandler.AllBuildings();
        for (int i = 0; i < buildings.Count; i++)
        {
            Building b = buildings[i];
            b.skipDesaturation = false;
            b.RefreshDesaturation();
        }

        foreach (Creature c in I.creaturesHandler.GetAllCreatures())
        {
            c.skipDesaturation = false;
            c.RefreshDesaturation();
        }

        foreach (MapTerrain mt in I.mapController.GetAllInnerTerrains())
        {
            mt.skipDesaturation = false;
            mt.RefreshDesaturation();
        }
    }

    public IEnumerator ForceUploadToCloud()
    {
        // Uploads options, game, profile and stats in that order while the loading message is
        // shown.
        loadingMessage.ShowLoading("Force uploading to cloud...");
        yield return saveSystemOptions.ForceUploadToCloud();
        yield return saveSystemGame.ForceUploadToCloud();
        yield return saveSystemProfile.ForceUploadToCloud();
        yield return saveSystemStats.ForceUploadToCloud();
        loadingMessage.HideLoading();
    }

    private class GameResult
    {
        public GameResultType resultType;
    }

    /// <summary>
    /// Phases follow a turn in numeric order from STARTING_DAY to NIGHT_TIME; IsPassWaitingTime and
    /// GoToNextDay depend on this set of values.
    /// </summary>
    public enum GamePhase
    {
        INTRO = 0,
        PREPARATION = 1,
        STARTING_DAY = 2,
        GATHERING_RESOURCES = 3,
        AUTOMATIC_SPENDING_RESOURCES = 4,
        PLAY_TIME = 5,
        END_TURN = 6,
        DAY_TIME = 7,
        NIGHT_TIME = 8,
        END = 9,
        CUTSCENE = 10,
    }

    public enum GameResultType
    {
        none = 0,
        won = 1,
        lost = 2,
        quit = 3,
    }

    public enum GameState
    {
        PAUSED = 0,
        PLAY = 1,
    }
}
