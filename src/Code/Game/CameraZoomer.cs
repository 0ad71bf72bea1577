using System.Collections;
using UnityEngine;

public class CameraZoomer : GameVisualElement
{
    public Vector2Int ViewCenter;
    private const int ZOOM_IN = 1;
    private const int UNZOOM = 0;
    private const int ZOOM_OUT = -1;

    private bool _isPerformingZoomCO;
    private bool _isAnimatingZoom;
    private bool _isManualZoom;
    private bool _isManualMove;

    private float _unzoomedOrthoSize;
    private float _globalZoomLevel;

    #region Transitions
    private Vector3 zoomFrom;
    private Vector3 zoomTo;
    private float orthoSizeFrom;
    private float orthoSizeTo;
    /// <summary>
    /// The transform to follow if needed
    /// </summary>
    private Transform zoomToTr;
    #endregion

    /// <summary>
    /// The singleton of this class
    /// </summary>
    public static CameraZoomer I;

    #region Mobile Version
    public static bool MOBILE_CONTROLS = false;
    private static bool UPDATE_UNZOOMED_ALWAYS = true;

    private TKPinchRecognizer pinchRecognizer;
    private TKPanRecognizer panRecognizer;

    #endregion

    private PixelTransform cameraPixelTransform;

    public float ZoomOutPercent = 1;

    private readonly float mobileZoomThreshold = 0.1f;

    /// <summary>
    /// Option property of the pan speed
    /// </summary>
    public FloatOption PanOption = new FloatOption(1, 9);

    public float PanMouseMultiplier = 50;
    private const float maxZoomCooldown = 0.2f;
    private float zoomCooldown;
    private Vector3 startDragPos;
    private Vector3 startDragCameraPos;
    private Vector3 currentDragPos;
    public bool isDragging;
    public bool isConsumingDraggingAction;

    private float zoomAxisDelta;
    private Vector3 lastUnzoomedPos;
    private bool isZoomFollowing;
    private Coroutine zoomCo;
    private float wantedManualSize;
    private bool hasSnapped;
    #region Parameters

    private bool Verbose { get { return DConfig.I.zoomVerbose; } }
    private int ZoomRatio { get { return GConfig.I.zoomRatio; } }
    private bool DiscreteZoom { get { return GConfig.I.discreteZoom; } }
    private int DiscreteZoomPhases { get { return GConfig.I.discreteZoomPhases; } }
    private bool EnablePanningButton { get { return GConfig.I.enablePanningButton; } }
    private float PanSpeed
    {
        get
        {
            float multiplier = 1;

            if (StaticInput.InputKeep(GameInput.shift))
            {
                multiplier = 2;
            }

            return GConfig.I.panningSpeed * multiplier * PanOption.Value;
        }
    }
    private float PanningThreshold { get { return GConfig.I.panningScreenThreshold; } }
    public int CameraZoomedLimitX { get { return Game.I.elderDefinitionHandler.GetCurrentElderDefinition().DefaultDetails.GridViewX; } }
    public int CameraZoomedLimitY { get { return Game.I.elderDefinitionHandler.GetCurrentElderDefinition().DefaultDetails.GridViewY; } }

    public bool AllowZoomAndPan { get { return GConfig.I.allowZoomAndPan; } }
    public float ZoomedOutSize { get { return _unzoomedOrthoSize * ZoomRatio * ZoomOutPercent; } }
    /// <summary>
    /// The normal camera size without any zoom. The origin view.
    /// </summary>
    public float UnzoomedSize { get { return _unzoomedOrthoSize; } }
    public float ZoomedInSize { get { return _unzoomedOrthoSize / ZoomRatio; } }
    bool ShouldHideMenusOnManualZoom
    {
        get
        {
            return !OConfig.Instance.allowZoomedInGameplay;
        }
    }
    bool ZoomAtCursor { get { return GConfig.I.zoomAtCursor; } }
    #endregion

    #region Query
    /// <summary>
    /// True if can currently pan
    /// </summary>
    public bool PanEnabled { get { return IsZoomedIn || (GConfig.I.PanOutHorizontal || GConfig.I.PanOutVertical); } }
    /// <summary>
    /// True if we are zoomed in (_globalZoomLevel is bigger than 0)
    /// </summary>
    public bool IsZoomedIn { get { return _globalZoomLevel > 0; } }
    public bool IsUnzoomed { get { return _globalZoomLevel == 0; } }
    public bool IsZoomedOut { get { return _globalZoomLevel < 0; } }
    /// <summary>
    /// The current level of zoom. -1 = most zoomed out, 1 = most zoomed in
    /// </summary>
    public float ZoomLevel { get { return _globalZoomLevel; } }
    /// <summary>
    /// The current level of zoom converted to a zoom scale that represents the magnification ant the anchored visuals
    /// </summary>
    public float ZoomScale
    {
        get
        {
            float zoomScale;
            float zoomLevel = ZoomLevel;
            float correction = 1;

            if (ZoomLevel > 0) // Zooming IN
            {
                zoomScale = Mathf.Lerp(1, 2, zoomLevel);
                float distanceFromMiddle = Mathf.Abs(zoomLevel - 0.5f) * 2;
                distanceFromMiddle *= distanceFromMiddle;
                correction = Mathf.Lerp(0.89f, 1, distanceFromMiddle);
            }
            else
            {
                zoomScale = Mathf.Lerp(1, 0.41681817f, -zoomLevel);
                float distanceFromMiddle = Mathf.Abs(zoomLevel + 0.5f) * 2;
                distanceFromMiddle *= distanceFromMiddle;
                correction = Mathf.Lerp(0.83f, 1, distanceFromMiddle);
            }
            zoomScale *= correction;
            return zoomScale;
        }
    }
    public float ZoomScaleUnclamped
    {
        get
        {
            if (ZoomLevel > 0)
            {
                return Mathf.Lerp(1, 2, ZoomLevel);
            }
            return Mathf.Lerp(1, 0.5f, -ZoomLevel);
        }
    }
    public float ZoomScale_ClampedToVisible { get { return Mathf.Max(1, ZoomScale); } }
    public bool CanPan { get; set; }

    /// <summary>
    /// The current zoom pos
    /// </summary>
    public Vector3 CurrentZoomPos { get { return CameraPos; } }
    #endregion
    #region Initialisation
    /// <summary>
    /// Sets the basic values
    /// </summary>
    public void Initialise()
    {
        I = this;

        cameraPixelTransform = Game.I.WorldTransform.GetOrAddComponent<PixelTransform>();

        _isAnimatingZoom = false;
        CanPan = true;

        ResetZoomLevel();
        UpdateUnzoomedOrthoSize();
    }
    /// <summary>
    /// When the camera has resized, refresh here
    /// </summary>
    public void UpdateUnzoomedOrthoSize()
    {
        _unzoomedOrthoSize = Game.I.MainCamera.orthographicSize;
    }
    public void EnableMobileControl()
    {
        pinchRecognizer = new TKPinchRecognizer();
        TouchKit.addGestureRecognizer(pinchRecognizer);
        pinchRecognizer
            .gestureRecognizedEvent +=
            (r) =>
            {
                if (!InputEnabler.Instance.CanInteractInGame) { return; }
                if (!Game.I.IsPlayTime()) { return; }
                if (_isAnimatingZoom) { return; }

                if (r.deltaScale > mobileZoomThreshold)
                {
                    ManualZoomIn();
                }
                else if (r.deltaScale < -mobileZoomThreshold)
                {
                    ManualResetZoom();
                }
            };
        panRecognizer = new TKPanRecognizer(0f);
        TouchKit.addGestureRecognizer(panRecognizer);
        panRecognizer
            .gestureRecognizedEvent +=
            (r) =>
            {
                if (!IsZoomedIn) { return; }
                if (_isAnimatingZoom) { return; }

                SetPos(CameraPos + (Vector3)r.deltaTranslation * (Time.deltaTime * 1f / 64 * PanSpeed), true);
            };
    }
    #endregion

    #region Updater
    public bool ADVANCED_ZOOM { get { return OConfig.Instance.advancedZoom; } }
    bool isHoldingControllerZoom
    {
        get
        {
            return
            StaticInput.InputKeep(GameInput.cameraZoomHold) ||
            StaticInput.InputKeep(GameInput.cameraZoomIn);
        }
    }
    public static bool JustMoved;

    public void Update()
    {
        if (JustMoved)
        {
            JustMoved = false;
        }

        isDragging = false;
        #region Debug keys

        if (Config.DEBUG_KEYS)
        {
            if (Input.GetKeyDown(KeyCode.Z))
            {
                ZoomTo(Vector3.zero);
            }
            if (Input.GetKeyDown(KeyCode.X))
            {
                ResetZoom();
            }
        }

        #endregion

        // PC
        if (PCInputController.ENABLED)
        {
            zoomAxisDelta = 0;

            bool overrideMouseCondition = false;

            if (InputEnabler.Instance.CanInteractInGame)
            {
                // Controller or (Keyboard AND mouse isn't on the screen)
                if (StaticInput.CurrentInputSystem != InputSystem.Keyboard || overrideMouseCondition || StaticInput.IsMouseOnScreen())
                {
                    #region Update cooldown

                    if (zoomCooldown >= 0)
                    {
                        zoomCooldown -= Time.deltaTime;
                    }

                    if (ADVANCED_ZOOM)
                    {
                        // No cooldown in this mode
                        zoomCooldown = 0;
                    }

                    #endregion

                    // Zooming and Pan

                    if (Game.I.IsPlayTime())
                    {
                        if (overrideMouseCondition || !UIUtils.IsOnGUI())
                        {
                            if (zoomCooldown <= 0)
                            {
                                if (ADVANCED_ZOOM)
                                {
                                    if (StaticInput.CurrentInputSystem == InputSystem.Controller && isHoldingControllerZoom)
                                    {
                                        zoomAxisDelta = StaticInput.InputDualAxis(GameInput.AnalogCameraPan_Joystick)[1] * OConfig.Instance.zoomSensitivity;
                                    }
                                    else if (StaticInput.CurrentInputSystem == InputSystem.Keyboard)
                                    {
                                        zoomAxisDelta = StaticInput.ScrollAxisDelta(true) * OConfig.Instance.zoomSensitivity;
                                    }
                                }
                                else if (TConfig.I.EnableZoomInEditor || !Application.isEditor)
                                {
                                    #region Zooming
                                    if (StaticInput.InputDown(GameInput.cameraZoomIn))
                                    {
                                        if (IsUnzoomed)
                                        {
                                            ManualZoomIn();
                                        }
                                        else if (IsZoomedOut)
                                        {
                                            ManualZoomIn();
                                        }
                                    }
                                    else if (StaticInput.InputDown(GameInput.cameraZoomOut))
                                    {
                                        if (IsZoomedIn)
                                        {
                                            ManualZoomOut();
                                        }
                                        else if (IsUnzoomed)
                                        {
                                            ManualZoomOut();
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }


                    if (Game.I.IsPlayTime() || OConfig.Instance.allowZoomedInGameplay && (!Game.I.IsShowingEvents()))
                    {
                        if (PanEnabled && !isZoomFollowing)
                        {
                            #region Panning
                            Vector3 dir = Vector3.zero;
                            Vector3 normalizedMouse = Vector3.zero;
                            bool atLeastOne = false;
                            if (EnablePanningButton)
                            {
                                GameInput mousePanning = GameInput.cameraPan; // Middle Mouse
                                if (StaticInput.InputDown(GameInput.cameraPan))
                                {
                                    startDragPos = Input.mousePosition;
                                    startDragCameraPos = CameraPos;
                                }
                                if (StaticInput.InputKeep(mousePanning))
                                {
                                    currentDragPos = Input.mousePosition;

                                    float threshold = 0.1f;
                                    Vector3 deltaPan = startDragPos - currentDragPos;
                                    float sqrDeltaMag = deltaPan.sqrMagnitude;
                                    deltaPan /= PanMouseMultiplier;

                                    if (ADVANCED_ZOOM)
                                    {
                                        // In this mode, globalZoomLevel = -1 : ZoomedOut, 0 : Not zoomerd, 1 : Zoomedin
                                        deltaPan = Vector3.Lerp(deltaPan, deltaPan * PanMouseMultiplier / 260f, (ZoomLevel + 1) / 2);
                                    }
                                    else
                                    {
                                        float zoomLevel = ZoomLevel;
                                        // Not zoomed
                                        if (zoomLevel == 0)
                                        {
                                            deltaPan *= PanMouseMultiplier / 130;
                                        }
                                        // Zoomed in
                                        else if (zoomLevel == 1)
                                        {
                                            deltaPan *= PanMouseMultiplier / 260;
                                        }
                                    }
                                    if (sqrDeltaMag > threshold * threshold)
                                    {
                                        isConsumingDraggingAction = true;
                                        isDragging = true;
                                        SetPos(startDragCameraPos + deltaPan, true);
                                    }

                                }
                            }

                            float analogPanThreshold = 0.1f;

                            // When holding zoom with controller, we have the priority on zooming
                            if (!atLeastOne && !isHoldingControllerZoom)
                            {
                                #region Joystick

                                dir.y = StaticInput.InputAxis(GameInput.cameraUp);

                                if (Mathf.Abs(dir.y) > analogPanThreshold)
                                {
                                    atLeastOne = true;
                                }

                                dir.x = StaticInput.InputAxis(GameInput.cameraRight);

                                if (Mathf.Abs(dir.x) > analogPanThreshold)
                                {
                                    atLeastOne = true;

                                }
                                #endregion
                                if (!atLeastOne)
                                {
                                    #region Keyboard

                                    if (StaticInput.InputKeep(GameInput.cameraLeft))
                                    {
                                        dir.x += -1f;
                                        atLeastOne = true;
                                    }
                                    if (StaticInput.InputKeep(GameInput.cameraRight))
                                    {
                                        dir.x += 1f;
                                        atLeastOne = true;
                                    }

                                    if (StaticInput.InputKeep(GameInput.cameraUp))
                                    {
                                        dir.y += 1f;
                                        atLeastOne = true;
                                    }

                                    if (StaticInput.InputKeep(GameInput.cameraDown))
                                    {
                                        dir.y += -1f;
                                        atLeastOne = true;
                                    }
                                    #endregion
                                }


                            }

                            if (!atLeastOne)
                            {
                                #region MacOS - joystick only

                                float[] axis = StaticInput.InputDualAxis(GameInput.AnalogCameraPan_Joystick);

                                if (!isHoldingControllerZoom)
                                {
                                    dir.y = axis[1];

                                    if (Mathf.Abs(dir.y) > analogPanThreshold)
                                    {
                                        atLeastOne = true;
                                    }

                                    dir.x = axis[0];

                                    if (Mathf.Abs(dir.x) > analogPanThreshold)
                                    {
                                        atLeastOne = true;

                                    }
                                }

                                #endregion
                            }

                            #region Mouse

                            if (GConfig.I.panningAtEdges &&
                            OConfig.Instance.AllowCameraEdgePanning &&
                            !atLeastOne &&
                            StaticInput.CurrentInputSystem == InputSystem.Keyboard
                            && CanPan && !DConfig.I.disableCameraPan
                            && !UIUtils.IsOnGUI()
                            )
                            {
                                normalizedMouse = Game.I.MainCamera.ScreenToViewportPoint(Input.mousePosition);
                                dir = Vector3.zero;

                                if (normalizedMouse.x > 1 - PanningThreshold)
                                {
                                    dir.x = 1 * (1 - (1 - normalizedMouse.x) / PanningThreshold);
                                }
                                if (normalizedMouse.x < PanningThreshold)
                                {
                                    dir.x = -1 * (1 - normalizedMouse.x / PanningThreshold);
                                }
                                if (normalizedMouse.y > 1 - PanningThreshold)
                                {
                                    dir.y = 1 * (1 - (1 - normalizedMouse.y) / PanningThreshold);
                                }
                                if (normalizedMouse.y < PanningThreshold)
                                {
                                    dir.y = -1 * (1 - normalizedMouse.y / PanningThreshold);
                                }
                            }
                            #endregion

                            if (IsZoomedOut)
                            {
                                if (!GConfig.I.PanOutHorizontal)
                                {
                                    dir.x = 0;
                                }
                                if (!GConfig.I.PanOutVertical)
                                {
                                    dir.y = 0;
                                }
                            }

                            _isManualMove = false;
                            if (dir != Vector3.zero && !Game.I.IsInCutscene() && !Game.I.IsPhase(Game.GamePhase.INTRO))
                            {
                                _isManualMove = true;
                                float multiplier = 1;
                                if (CONTINUOUS_ALIGN_TO_VIEW) { multiplier = maxZoomCooldown; }
                                SetPos(CameraPos + dir * (Time.deltaTime * 1f / 64 * PanSpeed * multiplier), true);
                            }
                            #endregion
                        }
                    }
                }
            }
        }

        StepManualControl();

    }

    #endregion

    #region Zoom Out
    /// <summary>
    /// Zoom out and end
    /// </summary>
    /// <returns></returns>
    public IEnumerator ZoomOutCO(bool manual = false)
    {
        Vector3 pos = -Game.I.WorldPos;
        InternalZoomOut(pos, manual);

        StopAllCoroutines();
        NewZoom(false);

        yield return WaitForEndOfZoom();
    }
    IEnumerator WaitForEndOfZoom()
    {
        bool needsToWait = _isPerformingZoomCO;
        if (needsToWait && Verbose) { Debug.LogWarning("Start - Waiting for end of zoom..."); }
        while (_isPerformingZoomCO)
        {
            yield return null;
        }
        if (needsToWait && Verbose) { Debug.LogWarning("Stop - Waiting for end of zoom"); }
    }
    public void ZoomOut(bool manual = false)
    {
        Vector3 pos = -Game.I.WorldPos;
        InternalZoomOut(pos, manual);

        NewZoom(false);
    }
    #endregion
    #region Zoom In
    /// <summary>
    /// Zoom on a position
    /// </summary>
    /// <param name="pos">The position to zoom</param>
    public void MoveTo(Vector3 pos, bool manual = false)
    {
        pos -= Game.I.WorldPos;
        InternalZoomIn(pos, manual, true);

        NewZoom(true);
    }
    /// <summary>
    /// Zoom on a position
    /// </summary>
    /// <param name="pos">The position to zoom</param>
    public void ZoomTo(Vector3 pos, bool manual = false)
    {
        pos -= Game.I.WorldPos;
        InternalZoomIn(pos, manual);

        NewZoom(false);
    }
    public IEnumerator ZoomToCO(Vector3 pos, bool forceMoveOnly = false)
    {
        InternalZoomIn(pos);

        NewZoom(forceMoveOnly);

        yield return WaitForEndOfZoom();
    }
    void ZoomInRefreshSizes(bool forceToInnerZoomLevel, bool moveOnly = false, bool manual = false)
    {
        zoomFrom = CameraPos;

        bool startedZooming = _isPerformingZoomCO && System.Math.Abs(wantedManualSize - UnzoomedSize) < 0.01f;

        if (ZoomLevel == 0 || startedZooming)
        {
            lastUnzoomedPos = zoomFrom;
            orthoSizeTo = ZoomedInSize;
            orthoSizeFrom = UnzoomedSize;
        }
        else if (ZoomLevel < 0)
        {
            orthoSizeTo = UnzoomedSize;
            orthoSizeFrom = ZoomedOutSize;
            if (forceToInnerZoomLevel)
            {
                orthoSizeTo = ZoomedInSize;
            }
        }
        else
        {
            orthoSizeFrom = ZoomedInSize;
            orthoSizeTo = orthoSizeFrom;
        }

        if (manual)
        {
            wantedManualSize = orthoSizeTo;
        }
    }

    public void ForceManualSizeToDefault()
    {
        wantedManualSize = _unzoomedOrthoSize;
    }
    void InternalZoomIn(Vector3 pos, bool manual = false, bool moveOnly = false)
    {
        upToLimit = false;
        zoomToTr = null;

        zoomTo = pos;
        zoomFrom = CameraPos;

        ZoomInRefreshSizes(!manual, moveOnly, manual);

        _isManualZoom = manual;
    }
    void InternalZoomOut(Vector3 pos, bool manual = false)
    {
        upToLimit = false;
        zoomToTr = null;

        zoomTo = pos;
        zoomFrom = CameraPos;

        ZoomOutRefreshSizes(manual);

        _isManualZoom = manual;
    }

    void ZoomOutRefreshSizes(bool manual)
    {
        zoomFrom = CameraPos;

        if (ZoomLevel == 0)
        {
            orthoSizeTo = ZoomedOutSize;
            orthoSizeFrom = UnzoomedSize;
        }
        else if (ZoomLevel > 0)
        {
            orthoSizeTo = UnzoomedSize;
            orthoSizeFrom = ZoomedInSize;
        }

        if (manual)
        {
            wantedManualSize = orthoSizeTo;
        }


    }
    #endregion
    #region Zoom follow
    /// <summary>
    /// Move on a transform
    /// </summary>
    /// <param name="tr">The transform to move on</param>
    public void MoveFollow(Transform tr)
    {
        InternalZoomFollow(tr);

        NewZoom(true);
    }

    /// <summary>
    /// Zoom on a transform
    /// </summary>
    /// <param name="tr"></param>
    public void ZoomFollow(Transform tr)
    {
        InternalZoomFollow(tr);

        NewZoom(false);
    }
    /// <summary>
    /// Stop a zoom follow
    /// </summary>
    public void StopZoomFollow()
    {
        isZoomFollowing = false;
    }

    public bool IsZoomFollowing { get { return isZoomFollowing; } }
    void InternalZoomFollow(Transform tr)
    {
        upToLimit = false;
        isZoomFollowing = true;
        zoomToTr = tr;

        zoomFrom = CameraPos;

        hasSnapped = false;

        ZoomInRefreshSizes(true);

        DeleteCurrentZoomCO();
    }
    #endregion

    /// <summary>
    /// Stops the current zoom coroutine, if any
    /// </summary>
    void DeleteCurrentZoomCO()
    {
        if (zoomCo != null)
        {
            StopCoroutine(zoomCo);
            zoomCo = null;
            _isPerformingZoomCO = false;
            _isAnimatingZoom = false;
        }
    }

    #region Zoom reset
    /// <summary>
    /// Just set the zoom level out. Set to 0 the _globalZoomLevel and refreshes the camera depth value
    /// </summary>
    public void ResetZoomLevel()
    {
        _globalZoomLevel = 0;
        Game.I.cameraResizer.SetOrthoSize(_unzoomedOrthoSize, true);
        PausedFollow = false;
        advancedWantedZoomOrthoSize = _unzoomedOrthoSize;
        RefreshAdvancedZoomLevel();
    }
    /// <summary>
    /// Reset the zoom to its initial position
    /// </summary>
    /// <param name="manual">Set to true if the reset was requested by the player</param>
    public void ResetZoom(bool manual = false)
    {
        if (!InternalResetZoom(manual)) { return; }
        NewZoom(false);
    }
    bool InternalResetZoom(bool manual = false)
    {
        zoomToTr = null;
        zoomTo = lastUnzoomedPos;
        zoomFrom = CameraPos;
        orthoSizeFrom = CurrentSize;
        orthoSizeTo = UnzoomedSize;
        _isManualZoom = manual;
        if (ADVANCED_ZOOM)
        {
            orthoSizeTo = advancedWantedZoomOrthoSize;
        }
        else
        {
            if (manual)
            {
                wantedManualSize = UnzoomedSize;
            }
            if (wantedManualSize > 0)
            {
                orthoSizeTo = wantedManualSize;
            }
        }

        DeleteCurrentZoomCO();

        StopZoomFollow();
        return true;
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Move on a transform
    /// </summary>
    /// <param name="tr"></param>
    /// <returns></returns>
    public IEnumerator MoveFollowCO(Transform tr, bool _upToLimit = false)
    {
        yield return ZoomFollowCO(tr, true, _upToLimit);
    }
    /// <summary>
    /// Zoom on a transform
    /// </summary>
    /// <param name="tr"></param>
    /// <returns></returns>
    public IEnumerator ZoomFollowCO(Transform tr, bool forceMoveOnly = false, bool _upToLimit = false)
    {
        InternalZoomFollow(tr);
        upToLimit = _upToLimit;

        NewZoom(forceMoveOnly);

        yield return WaitForEndOfZoom();
    }
    /// <summary>
    /// Reset the zoom to its initial position
    /// </summary>
    public IEnumerator ResetZoomCO()
    {
        while (_isAnimatingZoom)
        {
            Debug.LogWarning("Still zooming due to other reasons...");
            yield return null;
        }
        if (InternalResetZoom()==false) { yield break; }

        NewZoom(false);

        yield return WaitForEndOfZoom();
    }
    #endregion

    void NewZoom(bool moveOnly)
    {
        DeleteCurrentZoomCO();
        zoomCo = StartCoroutine(ZoomCO(moveOnly));
    }

    #region Big Zoom CO
    IEnumerator ZoomCO(bool moveOnly)
    {
        if (ADVANCED_ZOOM && _isManualZoom && !moveOnly) { yield break; }
        _isPerformingZoomCO = true;
        if (Verbose) { Debug.Log("ZoomCO ---- START"); }
        bool _isSizeTarget = moveOnly || System.Math.Abs(CurrentSize - orthoSizeTo) < .0001f;
        bool isZoomingMore = orthoSizeTo <= orthoSizeFrom;
        bool isInZoomInZone = System.Math.Abs(orthoSizeFrom - ZoomedInSize) < .01f || System.Math.Abs(orthoSizeTo - ZoomedInSize) < .01f;

        if (_isSizeTarget)
        {
            if (Verbose) { Debug.Log("ZoomCO ---- We are just moving! Do not zoom!"); }
            yield return MoveCO();

            _isPerformingZoomCO = false;

            yield break;
        }
        _isAnimatingZoom = true;
        var start = zoomFrom;
        var end = zoomTo;
        //  Remove the Z from the equation so bg and other elements seem to be frozen as we zoom
        end.z = start.z;

        var t = .0f;

        float period = GConfig.I.zoomCameraAutomaticPeriod;
        if (_isManualZoom)
        {
            period = GConfig.I.zoomCameraManualPeriod;
        }

        if (TConfig.I.UltraFastPassTurn)
        {
            period = .10f;
        }

        var startSize = CurrentSize;
        var endSize = orthoSizeTo;

        float lerpInitialValue = 0;
        // Detect if overshoot
        if (CurrentSize <= UnzoomedSize && System.Math.Abs(orthoSizeTo - ZoomedOutSize) > .01f && System.Math.Abs(orthoSizeFrom - ZoomedOutSize) > .01f)
        {
            lerpInitialValue = Mathf.InverseLerp(ZoomedInSize, UnzoomedSize, CurrentSize);// We want to take it from where it was
        }
        else
        {
            lerpInitialValue = Mathf.InverseLerp(UnzoomedSize, ZoomedOutSize, CurrentSize);// We want to take it from where it was
        }
        lerpInitialValue = isZoomingMore ? (1 - lerpInitialValue) : lerpInitialValue;

        // Avoid unnecessary delays for lerpings which start exactly from the start
        if (lerpInitialValue == 1)
        {
            lerpInitialValue = 0;
        }

        t = lerpInitialValue;

        if (Verbose) { Debug.Log(string.Format("ZoomCO ---- ZOOMING {0} FROM {1} TO {2} ortho size: {3} -> {4}\nFollow tr? {5} to pos: {6}", period, zoomFrom, zoomTo, startSize, endSize, zoomToTr != null ? zoomToTr.name : "NO", zoomToTr != null ? zoomToTr.position : end)); }
        while (t < 1.0f)
        {
            yield return null;

            if (zoomToTr)
            {
                end = zoomToTr.position - Game.I.WorldPos;
                end.z = start.z;
            }

            // Progress
            t += Time.deltaTime / period;

            float linearProgressValue = isZoomingMore ? (t) : (1 - t);

            // Position
            #region Camera frame

            Vector3 _zoomTo = Vector3.zero;

            float localT = (linearProgressValue * period) / GConfig.I.zoomMovementPeriod;
            float evaluatedValue = GConfig.I.moveZoomCurve.Evaluate(localT);
            float curvedLerpValue = isZoomingMore ? evaluatedValue : (1 - evaluatedValue);
            _zoomTo = Vector3.Lerp(start, end, curvedLerpValue);
            if (AllowZoomAndPan)
            {
                SetPos(_zoomTo, true);
            }


            #endregion
            #region Camera size

            float _t;

            if (DiscreteZoom)
            {
                // Discrete version
                _t = ((float)(Mathf.RoundToInt(DiscreteZoomPhases * linearProgressValue)) / (DiscreteZoomPhases * 1f));
            }
            else
            {
                _t = linearProgressValue;
            }

            _t = GConfig.I.zoomCurve.Evaluate(_t);

            _t = isZoomingMore ? _t : (1 - _t);

            float newSize = Mathf.Lerp(startSize, endSize, _t);

            Game.I.cameraResizer.SetOrthoSize(newSize);

            if (isInZoomInZone)
            {
                _globalZoomLevel = (Mathf.InverseLerp(UnzoomedSize, ZoomedInSize, newSize));
            }
            else
            {
                _globalZoomLevel = -(Mathf.InverseLerp(UnzoomedSize, ZoomedOutSize, newSize));
            }
            #endregion
        }
        if (Verbose) { Debug.Log("ZoomCO ---- Zooming end"); }
        // Set exact values
        SetPos(end);

        if (isZoomingMore && UPDATE_UNZOOMED_ALWAYS)
        {
            lastUnzoomedPos = end;
        }

        _isAnimatingZoom = false;
        _isPerformingZoomCO = false;
    }
    float CurrentSize { get { return Game.I.cameraResizer.GetOrthoSize(); } }
    IEnumerator MoveCO()
    {
        var start = zoomFrom;
        var end = zoomTo;


        var period = GConfig.I.zoomedInMovementPeriod;
        var t = .0f;


        while (t < 1.0f)
        {
            yield return null;

            if (zoomToTr)
            {
                end = zoomToTr.position - Game.I.WorldPos;
                end.z = start.z;
            }

            // Progress
            t += Time.deltaTime / period;


            // Position
            #region Camera frame

            Vector3 _zoomTo = Vector3.zero;

            float localT = t;
            float evaluatedValue = GConfig.I.zoomedInMoveCurve.Evaluate(localT);
            float curvedLerpValue = (evaluatedValue);
            _zoomTo = Vector3.Lerp(start, end, curvedLerpValue);
            if (AllowZoomAndPan)
            {
            SetPos(_zoomTo, true);
            }

            #endregion
        }
        SetPos(end);

        if (UPDATE_UNZOOMED_ALWAYS)
        {
            lastUnzoomedPos = end;
        }
    }
    #endregion
    void RefreshAdvancedZoomLevel()
    {
        float currentSize = advancedWantedZoomOrthoSize;

        if (currentSize < UnzoomedSize)
        {
            _globalZoomLevel = (Mathf.InverseLerp(UnzoomedSize, ZoomedInSize, currentSize));
        }
        else
        {
            _globalZoomLevel = -(Mathf.InverseLerp(UnzoomedSize, ZoomedOutSize, currentSize));
        }
    }
    public void LateUpdate()
    {
        if (ADVANCED_ZOOM && !_isPerformingZoomCO && zoomAxisDelta != 0)
        {
            // Zooming with (keyboard+mouse) or (controller while holding RS) 

            float absValue = zoomAxisDelta;
            if (absValue < 0)
            {
                absValue *= -1;
            }
            orthoSizeTo = (zoomAxisDelta > 0 ? ZoomedInSize : ZoomedOutSize);
            int multiplier = 5;
            float newSize = CurrentSize + ((zoomAxisDelta > 0 ? -absValue : absValue) * Time.deltaTime * multiplier);
            // Clamp closed ranges
            newSize = Mathf.Clamp(newSize, ZoomedInSize, ZoomedOutSize);
            Game.I.cameraResizer.SetOrthoSize(newSize);

            // In that mode, wanted zoom advanced is where we are now
            // This allows cameraResizer to have up-to-date values and have correct resizing
            advancedWantedZoomOrthoSize = newSize;
        }

        if (ADVANCED_ZOOM && !_isPerformingZoomCO && !Game.I.IsShowingEvents() && !Game.I.GameCutscenesHandler.IsPlaying)
        {
            // Content can zoom, not performing any cutscene or action. We just follow this camera
            RefreshAdvancedZoomLevel();
        }

        if (UPDATE_UNZOOMED_ALWAYS)
        {
            lastUnzoomedPos = CameraPos;
        }

        if (StaticInput.IsFocusingOnGrid && !isZoomFollowing
            && StaticInput.CurrentInputSystem == InputSystem.Controller
            && InputFocusGroup<MapTerrain>.isLerping
            && InputFocusGroupNonGeneric.manualFocus)
        {
            // Handle manual terrain controller displacement

            Vector3 cursorScreenPos = UIUtils.CursorScreenPos;  // Shorthand
            // Left and bottom are bigger to take into account the upper and right GUI items
            int leftAreaDetectionWidth = 210;
            int rightAreaDetectionWidth = 160;
            int bottomAreaDetectionHeight = 130;
#if UNITY_SWITCH
            // The bottom bar is bigger in the switch
            bottomAreaDetectionHeight = 245;
#endif
            int topAreaDetectionHeight = 130;
            if (cursorScreenPos.x > Screen.width - rightAreaDetectionWidth
                || cursorScreenPos.x < leftAreaDetectionWidth
                || cursorScreenPos.y > Screen.height - topAreaDetectionHeight
                || cursorScreenPos.y < bottomAreaDetectionHeight)
            {
                if (Game.I.BuildingPlacementHandler.hoveredTerrain != null)
                {
                    FollowStep(Game.I.BuildingPlacementHandler.hoveredTerrain.tr, 0.3f);
                }
            }
        }

        if (!isZoomFollowing) { return; }
        if (zoomToTr == null) { return; }

        FollowStep();
    }
    public void PauseFollowing()
    {
        PausedFollow = true;
        hasSnapped = false;
    }
    public bool PausedFollow { get; set; }
    #region Follow

    [Header("Parameters")]
    public float minFollowSpeed = 2;
    public float maxFollowSpeed = 10;
    public float zoomFollowMagnetThreshold = .1f;
    public float fastFollowDistance = 2f;
    public int followWindowSize = 10;

    void FollowStep(Transform targetTransform = null, float distanceMultiplier = 1f)
    {

        if (_isAnimatingZoom)
        {
            // Do nothing as we are zooming
            return;
        }

        if (PausedFollow)
        {
            // Do nothing as following is paused
            return;
        }

        Vector3 ourPositionHere = Vector3.zero;

        if (targetTransform == null)
        {
            targetTransform = zoomToTr;
        }
        else
        {
            hasSnapped = false;
        }
        // Vector2 is used to ignore Z when computing magnets
        float magnitude = Vector2.SqrMagnitude(ourPositionHere - targetTransform.position);

        if (hasSnapped
            || magnitude < zoomFollowMagnetThreshold * zoomFollowMagnetThreshold)
        {
            hasSnapped = true;
            SetPos(targetTransform.position - Game.I.WorldPos, true);
        }
        else
        {
            // Computes the lerp speed depending on the distance
            // We remove the magnet threshold as it is taken into account elsewhere
            float magnetSpeedAafterThreshold = fastFollowDistance - zoomFollowMagnetThreshold;
            float lerpSpeed = Mathf.Clamp((magnitude - zoomFollowMagnetThreshold * zoomFollowMagnetThreshold) / (magnetSpeedAafterThreshold), minFollowSpeed, maxFollowSpeed);

            Vector3 dir = targetTransform.position - ourPositionHere;
            float totalDistance = dir.magnitude * distanceMultiplier;

            dir.Normalize();
            Vector3 newPos = CameraPos + dir * Mathf.Min(lerpSpeed * Time.deltaTime, totalDistance);

            SetPos(newPos, true);
        }
    }
    #endregion

    bool upToLimit;
    public bool PixelPerfectPosition = true;
    float advancedWantedZoomOrthoSize;
    public override void SetPos(Vector3 p, bool moving = false)
    {
        if (_isManualMove || upToLimit)
        {
            float zoomScale = 1 + (0.5f * ZoomScale);

            Vector2Int viewCenter = ViewCenter;

            p.x = Mathf.Clamp(p.x,
                -CameraZoomedLimitX * zoomScale + viewCenter.x,
                CameraZoomedLimitX * zoomScale + viewCenter.x);
            p.y = Mathf.Clamp(p.y,
                -CameraZoomedLimitY * zoomScale + viewCenter.y,
                CameraZoomedLimitY * zoomScale + viewCenter.y);
        }

        Vector3 pos = new Vector3(-p.x, -p.y, Game.I.WorldPos.z);

        if (PixelPerfectPosition)
        {
            // This solves the issues with the pixel perfect camera and look really better
            cameraPixelTransform.SetPos(pos, moving);
        }
        else
        {
            // Default method

            tr.position = pos;
        }
        JustMoved = true;
    }

    #region Camera movement
    /// <summary>
    /// Camera in world position (Inverted)
    /// </summary>
    /// <returns></returns>
    Vector3 CameraPos
    {
        get
        {
            // THIS SOLVES THE BUG OF WRONG TARGET TERRAIN POSITION DURING PAN ZOOM (WITH GFXSMOOTH ACTIVE)
            Vector3 tempPos;
            if (PixelPerfectPosition)
            {
                // Solve bug of unclean camera position
                tempPos = cameraPixelTransform.smoothPos;
            }
            else
            {
                tempPos = tr.position;
            }
            tempPos.x *= -1;
            tempPos.y *= -1;
            return tempPos;
        }
    }
    #endregion

    public void EnableManualControl()
    {
        _manualControl = true;
    }

    bool _manualControl;

    void ManualZoomIn()
    {
        zoomCooldown = maxZoomCooldown;

        Vector3 screenPos = UIUtils.CursorScreenPos;

        if (ZoomAtCursor)
        {
            screenPos -= new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            screenPos /= 2;
            screenPos += new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
        Vector3 worldPos = Game.I.MainCamera.ScreenToWorldPoint(screenPos);

        ZoomTo(worldPos, true);

        if (ShouldHideMenusOnManualZoom)
        {
            Game.I.HideFrontMenus();
        }
    }
    public void ManualResetZoom()
    {
        zoomCooldown = maxZoomCooldown;

        ResetZoom(true);

        if (ShouldHideMenusOnManualZoom)
        {
            Game.I.ShowFrontMenus(false);
        }
    }
    public void ManualZoomOut()
    {
        zoomCooldown = maxZoomCooldown;

        ZoomOut(true);

        if (ShouldHideMenusOnManualZoom)
        {
            Game.I.ShowFrontMenus(false);
        }
    }
    public void StepManualControl()
    {
        if (!_manualControl) { return; }
    }

}
