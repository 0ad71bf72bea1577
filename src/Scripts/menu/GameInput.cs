/// <summary>
/// Abstract game inputs for menus, camera, cursor movement, modifier keys, captures and analog
/// axes, each given an explicit number rather than a place in declaration order. Every value from 0
/// to 59 is used exactly once, so the input numbers stay fixed even when members are listed out of
/// order. GameVar also names game variables and key labels.
/// </summary>
public enum GameInput
{
	NONE = 0,

	accept = 1,
	back = 2,
	option1 = 3,
	passTurn = 4,
    prevTab = 5,
    nextTab = 6,
	openResearch = 7,
    pause = 8,

	optionDown = 9,
	optionUp = 10,
	optionLeft = 11,
	optionRight = 12,
	optionAgepedia = 13,
	optionHints = 14,

	focusCommonMenu = 15,

	cameraZoomIn = 16,
	cameraZoomOut = 17,
    cameraPan = 18,

	cameraDown = 19,
	cameraLeft = 20,
	cameraRight = 21,
	cameraUp = 22,

	moveDown = 23,
	moveLeft = 24,
	moveRight = 25,
	moveUp = 26,

	shift = 27,
    ctrl = 33,
    alt = 58,

	recordGif = 28,
	takeScreenshot = 29,

	mainAction = 30,
	secondaryAction = 31,

	scrollAxis = 32,
	scrollPrev = 47,
	scrollNext = 48,

	openBuildingMenuLast = 34,
	openProphecy = 35,
	openMemories = 36,
	openBoons = 49,
	agepediaBack = 50,

	shiftToggle = 51,
    nextInfoList = 52,

    skipTutorial = 53,

    showActionSlots = 54,
    renamePip = 56,

    toggleMessageLog = 55,

    focusResources = 37,
	focusPips = 38,
	focusDomains = 39,

	AnalogMoveCursor_Joystick = 40,
	AnalogMoveCursor_Mouse = 41,
	AnalogCameraPan_Joystick = 42,
	AnalogCameraPan_Mouse = 43,
	AnalogCameraZoom = 44,
	AnalogScroll_Joystick = 45,
	AnalogScroll_Mouse = 46,

    cameraZoomHold = 59,

    specialMenuAction = 57,

    /// <summary>
    /// COUNT is one past the highest input, cameraZoomHold at 59, so it matches the number of
    /// inputs; END_ENUM is an alias for it.
    /// </summary>
    COUNT = 60,
    END_ENUM = COUNT,
}

/// <summary>
/// Implicitly numbered from 0, so INITIAL_FOOD is 0, KEY_CTRL is 15 and KEY_SIDE is 21.
/// </summary>
public enum GameVar
{
    INITIAL_FOOD,
    INITIAL_WOOD,
    POND_OUTPUT,
    PREDICTION_DAYS,
    CONTINUOUS_DAYS,
    START_EVENT_STRENGTH,
    YEAR_DAYS,
    GAME_YEARS,
    TARGET_PIP_NAME,
    TARGET_PIP_JOB,
    BASE_SCIENCE,
    FULL_SHACK,
    PIP1,
    PIP2,
    PREV_JOB,

    KEY_CTRL,
    KEY_SHIFT,
    KEY_AGEPEDIA,
    KEY_ALT,
    KEY_CAMERA_PAN,
    KEY_ZOOM,
    KEY_SIDE,
};
