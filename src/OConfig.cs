/*
 * Holds the player's option values in one ScriptableObject reached through Instance, with derived
 * properties that turn stored choices into the numbers the game uses. The instance comes from a
 * Resources asset or from the field defaults, and SetInstance can swap it.
 */
using System;
using UnityEngine;

// The player's options: video, audio, interface, controls and accessibility (the option holders save and load them)
public class OConfig : ScriptableObject
{
    private static OConfig _instance;
    public static OConfig Instance { get { if (_instance == null) PrepareInstance(); return _instance; } }

    // The asset at Resources/OConfig when there is one, else the defaults below
    public static void PrepareInstance()
    {
        // No-op once an instance exists, including one given through SetInstance.
        if (_instance != null) return;
        _instance = Resources.Load<OConfig>("OConfig");
        if (_instance == null) _instance = CreateInstance<OConfig>();
    }

    /// <summary>
    /// Instance then returns this config without loading the asset; passing null makes the next
    /// Instance call prepare one again.
    /// </summary>
    public static void SetInstance(OConfig config) { _instance = config; }

    [Header("Video")]
    public int resWidth = 1920;
    public int resHeight = 1080;
    public int refreshRate = 60;
    public FullScreenMode fullscreenMode = FullScreenMode.FullScreenWindow;
    public int vsyncCount = 1;
    public int targetFramerate = 60;
    public bool pixelPerfect = false;
    public bool autoAdjustScale = true;
    /// <summary>
    /// Read as ManualWorldScale = choice / 5: the default 10 gives 2, and 5 gives 1.
    /// </summary>
    public int hudScaleChoice = 10;
    /// <summary>
    /// Read as ManualHudScaleRatio = (choice - 1) / 8: 1 gives 0, the default 5 gives 0.5, and 9
    /// gives 1.
    /// </summary>
    public int hudScaleDeltaChoice = 5;
    public int gammaChoice = 100;
    public int saturationChoice = 100;

    [Header("Audio")]
    public bool masterOn = true;
    public bool musicOn = true;
    public bool sfxsOn = true;
    public bool uisfxOn = true;
    public bool voiceOn = true;
    public bool AudioFilterOn = true;
    public bool pauseMusicUnfocused = false;
    public bool pauseGameUnfocused = false;

    [Header("Language and text")]
    public LanguageID language = LanguageID.English;
    public FontChoice font = FontChoice.Default;
    public bool ForceMinFontSize = false;
    /// <summary>
    /// ActualTextSpeed is this plus one, so the default 2 gives 3; InstantText holds from 3 up.
    /// </summary>
    public int textSpeed = 2;
    public bool allowColoredKeywords = true;

    [Header("Game")]
    public bool showTutorial = true;
    public bool showHints = true;
    public bool showTooltip = true;
    public bool fasterPassTurn = false;
    public bool superPassTurn = false;
    public bool SkipDialogues = false;
    public bool SkipAllCutscenes = false;
    public bool InstantPopups = false;
    public bool confirmPassTurnOnWorkers = true;
    public bool confirmPassTurnOnHunger = true;
    public bool allowHolidayChanges = true;
    public bool analyticsOptedIn = false;
    public bool VagueThreatValues = false;
    public bool AutoassignFood = true;
    public bool AlwaysAutoLockPips = false;
    public bool DisablePipCourses = false;

    [Header("Interface")]
    public bool showActionSlotsAlways = false;
    public bool showSpecialActionsAlways = false;
    public bool showActionReminders = true;
    public bool showHitpoints = false;
    public bool showResMods = true;
    public bool ShowSingleResMods = false;
    public bool showZeroedResources = true;
    public int nColumnsInResources = 1;
    public bool highlightActiveBuildings = false;
    public bool invertHighlightToggle = false;
    public bool advancedZoom = false;
    public bool allowZoomedInGameplay = false;
    public bool NewZoomOutOnPassTurn = true;
    public bool useHardwareCursor = false;
    public bool allowCursorClickAnimation = true;
    public bool clampCursor = false;
    public float uiHoldTime = 0.5f;

    [Header("Controls")]
    public bool enableNativeController = true;
    public bool AllowCameraEdgePanning = false;
    /// <summary>
    /// Divided by ten in inputSensitivity and zoomSensitivity: the defaults 5 and 10 give 0.5 and
    /// 1.
    /// </summary>
    public int inputSensitivityChoice = 5;
    public int zoomSensitivityChoice = 10;
    public int controllerPassTurnDelay = 1;
    /// <summary>
    /// One slot per GameInput value below END_ENUM, indexed by the value's int.
    /// </summary>
    public int[] KeyBindings_Keyboard = new int[(int)GameInput.END_ENUM];
    public int[] KeyBindings_Controller = new int[(int)GameInput.END_ENUM];

    [Header("Accessibility")]
    public bool disableBlood = false;
    public bool disableTrembles = false;
    public bool disableFlashes = false;
    public bool disableSeasonalColors = false;

    public LanguageID LanguageID => language;
    public bool IsChinese => language == LanguageID.Chinese;
    public bool IsJapanese => language == LanguageID.Japanese;
    /// <summary>
    /// Only Chinese and Japanese count.
    /// </summary>
    public bool IsAsianLanguage => IsChinese || IsJapanese;
    public bool IsPolish => language == LanguageID.Polish;

    public void AssignLanguage(string languageName)
    {
        // Case-insensitive; a name that is no LanguageID value throws ArgumentException and leaves
        // the language unchanged.
        language = (LanguageID)Enum.Parse(typeof(LanguageID), languageName, true);
    }

    // text speed 0..3: the highest shows the text at once
    public bool InstantText => textSpeed >= 3;
    public float ActualTextSpeed => 1f + textSpeed;

    public float inputSensitivity => inputSensitivityChoice / 10f;
    public float zoomSensitivity => zoomSensitivityChoice / 10f;

    // hud scale choice 1..9, the middle is 1:1
    public float ManualHudScaleRatio => (hudScaleDeltaChoice - 1) / 8f;
    public float ManualWorldScale => hudScaleChoice / 5f;

    public int[] KeyBindingsOf(InputSystem inputSystem)
    {
        // Any input system other than Controller gets the keyboard bindings; the array itself is
        // returned, so edits to it change the config.
        return inputSystem == InputSystem.Controller ? KeyBindings_Controller : KeyBindings_Keyboard;
    }
}
