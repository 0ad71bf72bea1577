// Static game-wide settings: the constants of the scales and depths, and the flags set for each game
public static class Config
{
    // Scales and events
    public static int MIN_SCALE_VALUE = 0;
    /// <summary>
    /// These are static and not readonly, so any code can change them at run time.
    /// </summary>
    public static int MAX_SCALE_VALUE = 6;
    public static int MAX_SCALE_VALUE_UNCLAMPED = 7;
    public static int MAX_THREAT_FOR_STRENGTH = 6;
    public static int MAX_EVENT_WRITTEN_STRENGTH = 6;
    public static bool IGNORE_UNUSED_SCALES = true;
    public static bool TEST_ALL_EVENTS = false;

    // Depths and pixels
    public static float CAMERA_DEPTH = -10f;
    public static float PIPO_DEPTH = 0f;
    public static float PIPO_TOOL_DEPTH = -0.02f;
    public static float PIPO_HAT_DEPTH = -0.03f;
    public static float PER_PIXEL_DEPTH = 0.01f;
    public static float TARGET_PIXELS_TO_UNITS = 1f;

    // Day flow
    public static bool PRODUCTION_DURING_PASS_TURN = true;
    public static bool GATHER_RESOURCES_AT_END_OF_DAY = false;
    public static bool ADD_RESOURCES_AT_FIRST_TURN = false;
    public static bool HIDE_CURRENT_DAY_AT_NIGHT = false;
    public static bool HIDE_RESOURCE_POOL_DURING_NIGHT = false;

    // Intro and messages
    public static bool SHOW_INTRO_LOGO = true;
    public static bool SHOW_INTRO_MENU = true;
    public static bool SHOW_INTRO_MESSAGE = false;
    public static bool SHOW_ALPHA_MESSAGE = false;
    public static bool SHOW_CURRENT_TRACK_GUI = false;
    public static bool SHOW_HINTS = true;

    // Modes
    public static bool AUTO_DEMO_MODE = false;
    public static bool DEBUG_KEYS = false;
    public static bool PIRATING_CHECK = false;
    public static bool TEST_MOBILE_IN_EDITOR = false;

    // Tutorial, set for each game by InitialiseStaticForGame
    public static bool IN_TUTORIAL_SCENE = false;
    public static bool IN_TUTORIAL_DEDICATED = false;
    public static bool IN_TUTORIAL_CONTEXTUAL = false;
    /// <summary>
    /// Tests the dedicated and contextual flags, not IN_TUTORIAL_SCENE. After initialisation the
    /// dedicated flag equals the scene flag.
    /// </summary>
    public static bool IN_TUTORIAL_ANY { get { return IN_TUTORIAL_DEDICATED || IN_TUTORIAL_CONTEXTUAL; } }

    /// <summary>
    /// Reads GConfig.I, OConfig.Instance and TConfig.I, so those must be set first.
    /// ConfigRuntimeContainer.RefreshValues defines the first two. Only the tutorial flags,
    /// DEBUG_KEYS and SHOW_HINTS are reset here.
    /// </summary>
    public static void InitialiseStaticForGame()
    {
        IN_TUTORIAL_SCENE = GConfig.I.IsTutorialGame;
        IN_TUTORIAL_DEDICATED = IN_TUTORIAL_SCENE;
        // The two tutorial modes exclude each other: a tutorial game is dedicated. Any other game
        // is contextual only when both the game config and the player's option allow it.
        IN_TUTORIAL_CONTEXTUAL = !IN_TUTORIAL_SCENE && GConfig.I.enableTutorialInGame && OConfig.Instance.showTutorial;
        DEBUG_KEYS = TConfig.I.debugKeysEnabled;
        // Hints need both the game config switch and the player's option.
        SHOW_HINTS = GConfig.I.enableHints && OConfig.Instance.showHints;
    }
}
