/*
 * Keeps the game cameras' orthographic size, the screen resolution and the HUD canvas scale in
 * step. Initialise records the starting screen state and calls RefreshOrthoSize. That picks either
 * a pixel-perfect path, with the world scale chosen from how many times the grid's pixel size fits
 * on screen and pixel snap off, or a fixed path, with the starting ortho size kept and pixel snap
 * on. Resolution requests go through SetResolution, which writes both the OConfig settings and the
 * target fields that the ortho-size math reads. Update watches for window changes and refreshes
 * after a cooldown.
 */
using UnityEngine;

public class CameraResizer : MonoBehaviour {

    /// <summary>
    /// Pixels per world unit now in use. The dynamic path sets it from the target value times the
    /// resolution scale; the fixed path derives it from the camera's ortho size.
    /// </summary>
    private float currentPixelsToUnits;

    // target resolution might be different from real screen aspect (e.g. when multiplying scale!!)
    int targetResolutionWidth, targetResolutionHeight, targetRefreshRate;
    FullScreenMode targetFullScreen;

    public bool VERBOSE;

    private bool FIXED_RESOLUTION;
    private static readonly int PixelSnap = Shader.PropertyToID("PixelSnap");
    /// <summary>
    /// Main camera ortho size captured in Initialise; RefreshFixedOrthoSize restores it on every
    /// non-pixel-perfect refresh.
    /// </summary>
    private float initialOrtographicSize;

    private InterfaceRepositioner interfaceRepositioner;

    /// <summary>
    /// Always follow SetOrthoSize, and GetOrthoSize reads entry 0, so this array needs at least one
    /// element.
    /// </summary>
    public Camera[] camerasToZoom;
    /// <summary>
    /// Updated only when SetOrthoSize gets allCameras true, as both refresh paths pass.
    /// </summary>
    public Camera[] otherCameras;

    private float currentResolutionScale = 1f;

    public static bool VERBOSE_RESOLUTION = false;
    /// <summary>
    /// When true, CheckAspectRatio lowers the target height so width divided by height stays
    /// between the two bounds below.
    /// </summary>
    public static bool FORCE_ASPECT_RATIO_CONSTRAINTS = false;
    public static float MINIMUM_ASPECT_RATIO = 1f;
    public static float MAXIMUM_ASPECT_RATIO = 1.70f;

    private bool pixelPerfect;
    /// <summary>
    /// Each frame that sees a new window size restarts this countdown, so a drag-resize spread over
    /// many frames refreshes once, this many seconds after the last change.
    /// </summary>
    public float cooldownForAutoRefresh = 0.5f;
    private float tCooldown;

    public bool autoUpdateOnResize;

    /// <summary>
    /// Must run before any refresh: it reads the main camera's starting ortho size and finds the
    /// InterfaceRepositioner both refresh paths use. Targets start from Screen.currentResolution,
    /// which in windowed mode is the desktop mode rather than the window size.
    /// </summary>
    public void Initialise(){

        currentPixelsToUnits = Config.TARGET_PIXELS_TO_UNITS;

        interfaceRepositioner = FindObjectOfType<InterfaceRepositioner>();
        initialOrtographicSize = Game.I.MainCamera.orthographicSize;

        targetFullScreen = Screen.fullScreenMode;

        targetResolutionWidth = Screen.currentResolution.width;
        targetResolutionHeight = Screen.currentResolution.height;
        targetRefreshRate = Screen.currentResolution.refreshRate;

        if (VERBOSE_RESOLUTION) Debug.Log($"[Resolution] Screen current res: {Screen.currentResolution}");

        if (FIXED_RESOLUTION)
            SetResolution(640, 512);

        // init true suppresses the white flash on the pixel-perfect path only.
        RefreshOrthoSize(init: true);
    }


    private void Update() {
        if (autoUpdateOnResize) {
            // A mismatch copies the live size and mode into the targets, so the check is false
            // again next frame unless the window keeps changing.
            if (targetResolutionHeight != Screen.height || targetResolutionWidth != Screen.width || targetFullScreen != Screen.fullScreenMode) {

                var strTarget = $"({targetResolutionWidth}x{targetResolutionHeight}f{targetFullScreen})";
                var strCurrent = $"({Screen.width}x{Screen.height}f{Screen.fullScreen})";

                Debug.Log("Updating res... target "+strTarget+"  current "+strCurrent);

                tCooldown = cooldownForAutoRefresh;

                targetFullScreen = Screen.fullScreenMode;

                targetResolutionHeight = Screen.height;
                targetResolutionWidth = Screen.width;
            }
        }

        // Fires on the frame the countdown drops below zero; SetFullscreenMode reapplies the
        // targets through ApplyResolution before the ortho size is recomputed here.
        if(tCooldown>0f) {
            tCooldown -= Time.deltaTime;
            if(tCooldown < 0f) {
                tCooldown = 0;

                SetFullscreenMode(targetFullScreen);
                RefreshOrthoSize();
            }
        }
    }

    /// <summary>
    /// Complements backed by OConfig.autoAdjustScale, so setting autoResizeResolution flips both.
    /// </summary>
    public bool manualResizeResolution { get { return !autoResizeResolution; } }
    public bool autoResizeResolution { get { return OConfig.Instance.autoAdjustScale; } 
        set { OConfig.Instance.autoAdjustScale = value; } }

    public void RefreshOrthoSize(bool init = false) {
        if (OConfig.Instance.pixelPerfect) {
            RefreshDynamicOrthoSize(init);
        } else {
            RefreshFixedOrthoSize();
        }
    }
    /// <summary>
    /// Converts the grid plus a border to pixels and picks a world and HUD scale. Auto mode uses
    /// the over-threshold scales only when the target resolution reaches twice the world size on
    /// both axes, each times its GConfig modifier. Manual mode uses the player's values, and auto
    /// mode below the threshold keeps scale 1 and canvas 1. Pixels-to-units, every camera's ortho
    /// size and the zoomer's unzoomed size then follow from the chosen scale.
    /// </summary>
    public void RefreshDynamicOrthoSize(bool init = false) {
        CheckAspectRatio();

        currentResolutionScale = 1f;
        interfaceRepositioner.ResizeCanvases(1f);

        int gw = Grid.GRID_SIZE_X;
        int gh = Grid.GRID_SIZE_Y;

        int borderTiles = 2;
        float tileSection = 1.0625f;
        float tileRow = 0.78125f; 

        // Example: a grid 14 wide gives (14 + 2) * 1.0625 = 17 world units before
        // ViewGrid.WorldToPixel converts it.
        int targetPixelWidthForWorld = ViewGrid.WorldToPixel((gw + borderTiles) * tileSection);
        int targetPixelHeightForWorld = ViewGrid.WorldToPixel((gh + borderTiles) * tileRow);

        if (AUTO_MIN_RESOLUTION) {
            if (targetResolutionWidth < targetPixelWidthForWorld) {
                targetResolutionWidth = targetPixelWidthForWorld;
                SetResolution(targetResolutionWidth, targetResolutionHeight);
            }
            if (targetResolutionHeight < targetPixelHeightForWorld) {
                targetResolutionHeight = targetPixelHeightForWorld;
                SetResolution(targetResolutionWidth, targetResolutionHeight);
            }
        }

        // Example: if the world needs 600 pixels across and doubleWidthModifier is 1, auto scaling
        // needs a target width of at least 1200, and the same test applies to height.
        float modifiedTargetPixelWidthForWorld =
            (targetPixelWidthForWorld * 2) * GConfig.I.doubleWidthModifier;
        float modifiedTargetPixelHeightForWorld =
            (targetPixelHeightForWorld * 2) * GConfig.I.doubleHeightModifier;

        if (autoResizeResolution && targetResolutionWidth >= modifiedTargetPixelWidthForWorld && targetResolutionHeight >= modifiedTargetPixelHeightForWorld) {
            currentResolutionScale = GConfig.I.worldScaleOverThreshold;
            interfaceRepositioner.ResizeCanvases(GConfig.I.canvasScaleOverThreshold);
        } else if (manualResizeResolution) {
            currentResolutionScale = OConfig.Instance.ManualWorldScale;
            float minScale = 2f;
            float maxScale = 0.5f;
            // Ratio 0 gives 0.5, ratio 1 gives 2, ratio 0.5 gives 0.5 + 1.5 * 0.5 = 1.25.
            float manualHudScale = maxScale + (minScale - maxScale) * OConfig.Instance.ManualHudScaleRatio;

            if (PlatformManager.IsOnSteamDeck && OConfig.Instance.hudScaleDeltaChoice == 6) manualHudScale = 1.5f;

            interfaceRepositioner.ResizeCanvases(manualHudScale);
        }

        // Example: scale 1.5 on a target of 32 gives 48 pixels per unit, so a smaller ortho size
        // and less world on screen.
        currentPixelsToUnits = Config.TARGET_PIXELS_TO_UNITS * currentResolutionScale;

        SetOrthoSize(OrthoSizeFromPixelsToUnits(), allCameras: true);
        Game.I.cameraZoomer.UpdateUnzoomedOrthoSize();

        UnsetPixelSnap();

        // Reapplies the OConfig resolution through SetResolution, which also overwrites the target
        // fields with it.
        RefreshCurrentResolution();

        if(!init) Game.I.screenFlashGui.FlashAllShort(Color.white, null);

    }
    /// <summary>
    /// Inverse of the dynamic path: the ortho size returns to its initial value and pixels-to-units
    /// is derived from it, e.g. target height 720 with ortho size 10 gives 720 / 2 / 10 = 36. The
    /// flash plays on every call, including the first one from Initialise.
    /// </summary>
    public void RefreshFixedOrthoSize() {
        Debug.Log("NOT perfect update");
        CheckAspectRatio();

        SetOrthoSize(initialOrtographicSize, allCameras: true);
        Game.I.cameraZoomer.UpdateUnzoomedOrthoSize();

        currentPixelsToUnits = PixelsToUnitsFromOrthoSize();

        SetPixelSnap();
        interfaceRepositioner.ResizeCanvases(1f);

        RefreshAtCurrentResolution();

        Game.I.screenFlashGui.FlashAllShort(Color.white, null);
    }

    public float GetOrthoSize() {
        return camerasToZoom[0].orthographicSize;
    }

    public void SetOrthoSize(float v, bool allCameras = false) {

        if(VERBOSE) Debug.LogError($"Set Ortho Size: {v}");

        foreach (var c in camerasToZoom)
        {
            c.orthographicSize = v;
        }

        if (allCameras)
            foreach (var c in otherCameras)
            {
                c.orthographicSize = v;
            }


        if (Game.Ready) CameraZoomer.JustMoved = true;
    }

    /// <summary>
    /// Only the width is kept; the height is recomputed from the violated bound and truncated.
    /// Example: 1920x1080 is about 1.778, above 1.70, so the height becomes (int)(1920 / 1.70) =
    /// 1129. Inside the bounds the targets resync to the live Screen size. Nothing happens when the
    /// flag is false.
    /// </summary>
    void CheckAspectRatio() {
        if (FORCE_ASPECT_RATIO_CONSTRAINTS) {
            var rat = (targetResolutionWidth * 1f) / (targetResolutionHeight * 1f);
            if (rat < MINIMUM_ASPECT_RATIO) {
                targetResolutionHeight = (int)(targetResolutionWidth * 1f / MINIMUM_ASPECT_RATIO);
                SetResolution(targetResolutionWidth, targetResolutionHeight);
                if (VERBOSE_RESOLUTION) Debug.Log("INCREASED RATIO TO " + MINIMUM_ASPECT_RATIO + " FROM " + rat);
            } else if (rat > MAXIMUM_ASPECT_RATIO) {
                targetResolutionHeight = (int)(targetResolutionWidth * 1f / MAXIMUM_ASPECT_RATIO);
                SetResolution(targetResolutionWidth, targetResolutionHeight);
                if (VERBOSE_RESOLUTION) Debug.Log("DECREASED RATIO TO " + MAXIMUM_ASPECT_RATIO + " FROM " + rat);
            } else {
                targetResolutionHeight = Screen.height;
                targetResolutionWidth = Screen.width;
            }
        }
    }

    void RefreshAtCurrentResolution() {
        CursorLocker.ClampCursor();

    }

    /// <summary>
    /// Ortho size is half the view height in world units: a 1080-pixel target at 27 pixels per unit
    /// gives 1080 / 2 / 27 = 20.
    /// </summary>
    float OrthoSizeFromPixelsToUnits() {
        return (1f * targetResolutionHeight) / 2f / currentPixelsToUnits;
    }

    float PixelsToUnitsFromOrthoSize() {
        return (1f * targetResolutionHeight) / 2f / Game.I.MainCamera.orthographicSize;
    }

    public float GetCurrentUnitsToPixels() {
        return 1f / currentPixelsToUnits;
    }
    public float GetCurrentPixelsToUnits() {
        return currentPixelsToUnits;
    }

    public float CurrentResolutionScale { get { return currentResolutionScale; } }

    /// <summary>
    /// sharedMaterial changes the material shared by every renderer using it, not a per-renderer
    /// copy.
    /// </summary>
    public void SetPixelSnap() {
        foreach (var sr in ppSpriteRenderers) {
            sr.sharedMaterial.SetFloat(PixelSnap, 1f);
        }
    }

    public void UnsetPixelSnap() {
        foreach (var sr in ppSpriteRenderers) {
            sr.sharedMaterial.SetFloat(PixelSnap, 0f);
        }
    }

    /// <summary>
    /// StartCoroutine runs the body up to its yield break at once, so the resolution is applied
    /// within this call.
    /// </summary>
    public void SetFullscreenMode(FullScreenMode fullscreenMode) {
        StartCoroutine(SetFullscreenCO(fullscreenMode));
    }

    Resolution GetCurrentWindowResolution() {
        return new Resolution(){
            width = Screen.width,
            height = Screen.height,
            refreshRate = Screen.currentResolution.refreshRate
        };
    }

    System.Collections.IEnumerator SetFullscreenCO(FullScreenMode fullscreenMode) {
        targetFullScreen = fullscreenMode;

        ApplyResolution(targetResolutionWidth, targetResolutionHeight, fullscreenMode, targetRefreshRate);

        yield break;
    }

    Resolution GetMaximumScreenResolution() {
        return Screen.resolutions[Screen.resolutions.Length - 1];
    }

    /// <summary>
    /// Sets hudScaleChoice from the width first: up to 640 gives 1, up to 800 gives 2, up to 1600
    /// gives 5, wider gives 10, so 1280 wide gives 5. The refresh runs after SetResolution so it
    /// reads the new targets.
    /// </summary>
    public void ApplyResolution(int w, int h, FullScreenMode fullScreenMode, int refreshRate) {

        if(w <= 640) {
            OConfig.Instance.hudScaleChoice = 1;
        }
        else if(w <= 800) {
            OConfig.Instance.hudScaleChoice = 2;
        }
        else if (w <= 1366) {
            OConfig.Instance.hudScaleChoice = 5;
        }
        else if (w <= 1600) {
            OConfig.Instance.hudScaleChoice = 5;
        }
        else if (w < 1920) {
            OConfig.Instance.hudScaleChoice = 10;
        }
        else if (w >= 1920) {
            OConfig.Instance.hudScaleChoice = 10;
        }


        SetResolution(w, h, fullScreenMode, refreshRate);
        RefreshOrthoSize();
    }

    /// <summary>
    /// Keeps the stored fullscreen mode and refresh rate.
    /// </summary>
    public void SetResolution(int w, int h) {
        SetResolution(w, h, OConfig.Instance.fullscreenMode, OConfig.Instance.refreshRate);
    }

    public void RefreshCurrentResolution() {
        SetResolution(
            OConfig.Instance.resWidth, 
            OConfig.Instance.resHeight, 
            OConfig.Instance.fullscreenMode, 
            OConfig.Instance.refreshRate);
    }

    /// <summary>
    /// OConfig and the targets are written before the IGNORE_RESOLUTION_SETTING_DURING_LOAD check,
    /// so while that flag is set a request is recorded but neither Screen.SetResolution nor the
    /// cursor clamp runs.
    /// </summary>
    public void SetResolution(int w, int h, FullScreenMode fullScreenMode, int refreshRate) {
        if(VERBOSE_RESOLUTION) Debug.Log(string.Format("[Resolution] SETTING RESOLUTION {0}x{1} fullscreen {2} refresh {3}", w, h, fullScreenMode, refreshRate));

        OConfig.Instance.resWidth = w;
        OConfig.Instance.resHeight = h;
        OConfig.Instance.refreshRate = refreshRate;
        OConfig.Instance.fullscreenMode = fullScreenMode;

        targetResolutionHeight = h;
        targetResolutionWidth = w;
        targetRefreshRate = refreshRate;
        targetFullScreen = fullScreenMode;

        if (IGNORE_RESOLUTION_SETTING_DURING_LOAD) return;

        if (VERBOSE_RESOLUTION) Debug.Log($"[Resolution] SETTING RESOLUTION APPLIED!");

        Screen.SetResolution(w, h, fullScreenMode, refreshRate);
        RefreshAtCurrentResolution();
    }

    private static bool AUTO_MIN_RESOLUTION = false;

    public static bool IGNORE_RESOLUTION_SETTING_DURING_LOAD = false;

    public SpriteRenderer[] ppSpriteRenderers;
}
