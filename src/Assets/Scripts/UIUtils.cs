/*
 * Converts points between cursor, screen, UI-anchored and world space, and sets up layouts,
 * truncated text and layered icons on UI elements. Conversions share the cameras found once by
 * SetupCameras and the global CURRENT_UI_SCALE, and they read zoom and pan from the camera zoomer.
 * A UI point is a pixel offset from the screen centre, which may also be divided by the UI scale
 * or the zoom. Flags on the floating manager decide which of those corrections a conversion
 * applies.
 */
using System;
using System.Linq;
using Age;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class UIUtils
{
    public static Vector3 CursorUIPos
    {
        get
        {
            Vector3 v = ScreenToUIPoint(Game.I.cursorGui.tr.position);
            return v;
        }
    }
    public static Vector3 CursorPosForUIElements
    {
        get
        {
            return Game.I.cursorGui.tr.anchoredPosition;
        }
    }

    public static Vector3 CursorScreenPos
    {
        get
        {
            return uiCamera.WorldToScreenPoint(Game.I.cursorGui.tr.position);
        }
    }

    static bool hasSetupCameras;
    public static Camera worldCamera;
    public static Camera uiCamera;
    /// <summary>
    /// Runs its lookups only on the first call. CursorScreenPos and RectToWorldPos read the cameras
    /// without calling this, so it must have run before them.
    /// </summary>
    public static void SetupCameras()
    {
        if (hasSetupCameras)
        {
            return;
        }
        hasSetupCameras = true;
        uiCamera = GameObject.Find("UI Camera - UnZooming").GetComponent<Camera>();
        worldCamera = Game.I.MainCamera;
    }

    public static Vector2 GetRectScreenPosition(RectTransform rectTr)
    {
        SetupCameras();
        return RectTransformUtility.WorldToScreenPoint(uiCamera, rectTr.position);
    }

    public static bool ScreenPointInRectTr(this RectTransform rectTr, Vector2 screenPoint)
    {
        SetupCameras();
        return RectTransformUtility.RectangleContainsScreenPoint(rectTr, screenPoint, uiCamera);
    }

    /// <summary>
    /// Divides the smoothed cursor position by the zoom scale and drops depth; at zoom scale 2, a
    /// cursor at (100, 50) gives (50, 25).
    /// </summary>
    public static Vector3 CursorWorldPos()
    {
        Vector3 v = Game.I.cursorGui.SmoothPos;
        float scale = CameraZoomer.I.ZoomScale;
        v /= scale;
        v.z = 0;
        return v;
    }

    public static Vector3 CursorVillagePos()
    {
        Vector3 p = CursorWorldPos() - Game.I.WorldPos;
        p.z = 0;
        return p;
    }

    public static bool MouseIsOnScreen
    {
        get
        {
            SetupCameras();
            return uiCamera.ScreenToViewportPoint(Input.mousePosition).Inside(0, 1, 0, 1);
        }
    }

    /// <summary>
    /// Returns false unless the current input system is the mouse, and also returns false, with a
    /// warning, when IsNull reports the rect missing.
    /// </summary>
    public static bool MouseIsOver(RectTransform rectTr, bool considerZoom = false)
    {
        if (StaticInput.CurrentInputSystem != InputSystem.Mouse)
        {
            return false;
        }
        SetupCameras();
        if (rectTr.IsNull())
        {
            Cat.Debug.LogWarning($"Over null rect!");
            return false;
        }
        Rect rect = rectTr.rect;
        Vector3 worldPos = rectTr.position;
        // Centres the rect on the screen point of the transform's position (its pivot) and keeps
        // the rect's local width and height.
        rect.center = RectTransformUtility.WorldToScreenPoint(uiCamera, worldPos);
        float newUIScale = CURRENT_UI_SCALE;
        if (considerZoom)
        {
            newUIScale *= CameraZoomer.I.ZoomScale;
        }
        // Shifting the centre by half the growth and then widening (which keeps xMin fixed) scales
        // the box about that point: width 100, scale 2 and centre 500 give xMin 400 and xMax 600.
        rect.center -= new Vector2(rect.width, rect.height) * (newUIScale - 1) / 2;

        rect.width *= newUIScale;
        rect.height *= newUIScale;

        Vector3 mousePos = Input.mousePosition;
        return rect.Contains(mousePos);
    }
    /// <summary>
    /// Round-trips through UI space on the world camera: it divides by zoom (and applies
    /// multiplier1) on the way in, adds the camera zoomer's position on the way out, then flattens
    /// to z = 0.
    /// </summary>
    public static Vector3 UIWorldToGameWorld(this Vector3 uiWorldPos)
    {
        Vector3 pos = UIToWorldPoint(WorldToUIPoint(uiWorldPos, true, false, worldCamera), false, true, worldCamera);
        pos.z = 0;
        return pos;
    }

    /// <summary>
    /// Converts with the interface repositioner's resize-scale choice, then, when asked, clamps the
    /// point inside the screen using the rect's own width and height.
    /// </summary>
    public static void FollowPosFromUI(RectTransform rt, Vector3 p, bool keepInsideScreen, bool unaffectedByZoom)
    {
        p = WorldToUIPoint(p, unaffectedByZoom, false, null, Game.I.interfaceRepositioner.FollowPosFromUI_useResizeScale);
        if (keepInsideScreen)
        {
            Rect r = rt.rect;
            p = Game.I.interfaceRepositioner.CheckLimitsUI(p, r.width, r.height, false,false, 0, false);
        }
        rt.anchoredPosition = p;
    }

    /// <summary>
    /// The camera defaults to worldCamera. Pan removal subtracts the camera zoomer's position
    /// before projecting, and the screen point is then recentred on the screen middle, so on a 1920
    /// by 1080 screen the pixel (960, 540) becomes (0, 0).
    /// </summary>
    public static Vector3 WorldToUIPoint(Vector3 worldPos, bool unaffectedByZoom = false, bool unaffectedByPan = false, Camera targetCamera = null, bool useResizeScale = false)
    {
        SetupCameras();
        if (targetCamera.IsNull())
        {
            targetCamera = worldCamera;
        }
        if (unaffectedByPan)
        {
            worldPos -= Game.I.cameraZoomer.transform.position;
        }
        Vector3 p = targetCamera.WorldToScreenPoint(worldPos);
        p.z = 0;
        p.x -= Screen.width / 2;
        p.y -= Screen.height / 2;

        // These two conditions each divide by CURRENT_UI_SCALE on their own, so when both hold the
        // point is divided by the scale twice.
        if (useResizeScale)
        {
            p /= CURRENT_UI_SCALE;
        }
        if (Game.I.floatingManager.NotNull() && Game.I.floatingManager.setUIScale)
        {
            p /= CURRENT_UI_SCALE;
        }

        // Removes the zoom factor from the offset; multiplier1 is then applied as given.
        if (unaffectedByZoom)
        {
            p /= Game.I.cameraZoomer.ZoomScale;
            p *= Game.I.multiplier1;
        }
        return p;
    }


    static Vector3 WorldToUIPointFLOAT(Vector3 worldPos)
    {
        SetupCameras();
        Camera targetCamera = uiCamera;
        worldPos += Game.I.cameraZoomer.transform.position;
        Vector3 p = targetCamera.WorldToScreenPoint(worldPos);
        p.z = 0;
        p.x -= Screen.width / 2;
        p.y -= Screen.height / 2;
        return p;
    }


    /// <summary>
    /// Recentres a screen point on the screen middle and divides it by CURRENT_UI_SCALE; with scale
    /// 2 on a 1920 by 1080 screen, (1160, 540) becomes (100, 0).
    /// </summary>
    public static Vector3 ScreenToUIPoint(Vector3 p)
    {
        SetupCameras();
        p.z = 0;
        p.x -= Screen.width / 2;
        p.y -= Screen.height / 2;

        p /= CURRENT_UI_SCALE;

        return p;
    }

    /// <summary>
    /// Undoes WorldToUIPoint's steps in reverse order before unprojecting. Its default camera is
    /// uiCamera rather than worldCamera, and its scale step follows getUIScale, not setUIScale.
    /// </summary>
    static Vector3 UIToWorldPoint(Vector3 p, bool unaffectedByZoom = false, bool unaffectedByPan = false, Camera targetCamera = null)
    {
        SetupCameras();
        if (targetCamera.IsNull())
        {
            targetCamera = uiCamera;
        }
        if (unaffectedByPan)
        {
            p += Game.I.cameraZoomer.transform.position;
        }
        if (unaffectedByZoom)
        {
            p *= Game.I.cameraZoomer.ZoomScale;
        }
        p.x += Screen.width / 2;
        p.y += Screen.height / 2;
        if (Game.I.floatingManager.NotNull() && Game.I.floatingManager.getUIScale)
        {
            p *= CURRENT_UI_SCALE;
        }
        p = targetCamera.ScreenToWorldPoint(p);
        return p;
    }

    public static bool USE_RESIZER_SCALE = true;
    public static float CURRENT_UI_SCALE = 1;

    /// <summary>
    /// With a controller, the pointer never counts as over the GUI; otherwise the event system's
    /// pointer-over check decides.
    /// </summary>
    public static bool IsOnGUI()
    {
        if (StaticInput.CurrentInputSystem == InputSystem.Controller)
        {
            return false;
        }
        return EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Projects through uiCamera with the camera zoomer's position added and no scale correction.
    /// FixActualUIPos then adds the pan again while leaving through uiCamera and subtracts it while
    /// re-entering through worldCamera.
    /// </summary>
    public static Vector3 FixActualUIPos_FromWorldPos(Vector3 worldPos)
    {
        return FixActualUIPos(WorldToUIPointFLOAT(worldPos));
    }

    static Vector3 FixActualUIPos(Vector3 uiPos)
    {
        return WorldToUIPoint(UIToWorldPoint(uiPos, false, true), false, true);
    }

    public static Vector3 RectToWorldPos(RectTransform uiRectTr)
    {
        return worldCamera.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(uiRectTr.transform.position));
    }

    /// <summary>
    /// Applies each enabled floating-manager flag in a fixed order: scale divide, scale multiply,
    /// zoom divide, zoom multiply, add pan, subtract pan. Opposite flags set together cancel out;
    /// dividing and then multiplying by a UI scale of 2 returns the input.
    /// </summary>
    public static Vector3 CheckMultipliers(Vector3 p)
    {
        if (Game.I.floatingManager.divideCurrentUIScale)
        {
            p /= CURRENT_UI_SCALE;
        }
        if (Game.I.floatingManager.multiplyCurrentUIScale)
        {
            p *= CURRENT_UI_SCALE;
        }
        if (Game.I.floatingManager.divideZoom)
        {
            p /= Game.I.cameraZoomer.ZoomScale;
        }
        if (Game.I.floatingManager.multiplyZoom)
        {
            p *= Game.I.cameraZoomer.ZoomScale;
        }
        if (Game.I.floatingManager.addCameraPos)
        {
            p += Game.I.cameraZoomer.transform.position;
        }
        if (Game.I.floatingManager.subtractCameraPos)
        {
            p -= Game.I.cameraZoomer.transform.position;
        }
        return p;
    }
    /// <summary>
    /// Rebuilds the rect at once, then toggles the fitter off and on so its enable logic marks it
    /// dirty for another layout pass.
    /// </summary>
    public static void RefreshFitter(ContentSizeFitter fitter)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(fitter.GetComponent<RectTransform>());
        fitter.enabled = false;
        fitter.enabled = true;
    }
    /// <summary>
    /// Activates the object first, because layout components on an inactive object take no part in
    /// a rebuild. It then marks the rect, forces the rebuild, updates the rect transforms and
    /// flushes all canvases.
    /// </summary>
    public static void RefreshLayout(this RectTransform rectTR)
    {
        rectTR.gameObject.SetActiveFast(true);
        LayoutRebuilder.MarkLayoutForRebuild(rectTR);
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTR);
        rectTR.ForceUpdateRectTransforms();
        Canvas.ForceUpdateCanvases();
    }
    public static void RefreshLayoutNoCanvas(this RectTransform rectTR)
    {
        rectTR.gameObject.SetActiveFast(true);
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTR);
        rectTR.ForceUpdateRectTransforms();
    }

    public static float Top(this RectTransform rt)
    {
        return rt.offsetMax.y;
    }
    public static void SetPosY(this RectTransform rt, float v)
    {
        rt.localPosition = new Vector3(rt.localPosition.x, v, rt.localPosition.z);
    }
    public static void SetBottom(this RectTransform rt, float v)
    {
        rt.offsetMin = new Vector2(rt.offsetMin.x, v);
    }

    public static void SetStretch(this RectTransform rt)
    {
        rt.anchorMin = new Vector2(0, 0);
        rt.anchorMax = new Vector2(1, 1);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
    }

    /// <summary>
    /// Lays out a 20-unit-high row of icon and text whose width stays as set, so the size fitters
    /// are removed from both the element and the text.
    /// </summary>
    public static void SetFixedLength(GameUIElement el, TextUI textUI, Image iconUI)
    {
        el.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20);

        var iconUIRT = iconUI.GetComponent<RectTransform>();
        iconUIRT.anchoredPosition3D = new Vector3(10, 0, 0);
        iconUIRT.pivot = new Vector2(0.5f, 0.5f);
        iconUIRT.anchorMin = new Vector2(0, 0.5f);
        iconUIRT.anchorMax = new Vector2(0, 0.5f);

        var ctacf = el.GetComponent<ActualContentFitter>();
        if (ctacf != null)
        {
            UnityEngine.Object.DestroyImmediate(ctacf);
        }
        var textUICtf = textUI.GetComponent<ContentSizeFitter>();
        if (textUICtf != null)
        {
            UnityEngine.Object.DestroyImmediate(textUICtf);
        }

        var ctf = textUI.GetComponent<ContentSizeFitter>();
        if (ctf != null)
        {
            UnityEngine.Object.DestroyImmediate(ctf);
        }
        // The text spans the parent's width minus 26 units, pivots on its right edge and moves 4
        // units left. With a parent width of 100, the text is 74 wide and runs from 22 to 96, just
        // past the icon centred at 10.
        var textUIRT = textUI.GetOrAddComponent<RectTransform>();
        textUIRT.pivot = new Vector2(1, 0.5f);
        textUIRT.anchorMin = new Vector2(0, 0.5f);
        textUIRT.anchorMax = new Vector2(1, 0.5f);
        textUIRT.anchoredPosition3D = new Vector3(-4, 0, 0);

        textUIRT.sizeDelta = new Vector2(-26, 20);

        textUI.textUI.alignment = TMPro.TextAlignmentOptions.Right;

    }
    /// <summary>
    /// Builds the same 20-unit row but lets its width follow the text. The text sizes to its
    /// preferred width, pinned 22 units from the left edge, and the element gets an
    /// ActualContentFitter with matchWidth set and a padding of 8.
    /// </summary>
    public static void SetDynamicLength(GameUIElement el, TextUI textUI, Image iconUI)
    {
        el.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20);

        var iconUIRT = iconUI.GetComponent<RectTransform>();
        iconUIRT.anchoredPosition3D = new Vector3(10, 0, 0);
        iconUIRT.pivot = new Vector2(0.5f, 0.5f);
        iconUIRT.anchorMin = new Vector2(0, 0.5f);
        iconUIRT.anchorMax = new Vector2(0, 0.5f);

        var acf = el.GetOrAddComponent<ActualContentFitter>();
        acf.matchWidth = true;
        acf.paddingWidth = 8;
        var textUICtf = textUI.GetOrAddComponent<ContentSizeFitter>();
        textUICtf.enabled = true;
        textUICtf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

        var textUIRT = textUI.GetOrAddComponent<RectTransform>();
        textUIRT.pivot = new Vector2(0, 0.5f);
        textUIRT.anchorMax = new Vector2(0, 0.5f);
        textUIRT.anchorMin = new Vector2(0, 0.5f);
        textUIRT.anchoredPosition3D = new Vector3(22, 0, 0);

        textUI.textUI.alignment = TMPro.TextAlignmentOptions.Right;
    }

    /// <summary>
    /// Shortens the string one character at a time, adding two dots, until the mesh no longer
    /// reports truncation or no characters are left; the mesh update after each apply refreshes
    /// isTextTruncated. For example, Woodcutter becomes Woodcutte.. and then Woodcutt.. and so on.
    /// If nothing fits, the result is just the two dots, and an empty string is applied once with
    /// no loop.
    /// </summary>
    public static void FitText(TextUI textUI, string str)
    {
        textUI.textUI.overflowMode = TMPro.TextOverflowModes.Truncate;
        textUI.Apply(str);

        textUI.textUI.ForceMeshUpdate(true);

        int j = 0;
        while (textUI.textUI.isTextTruncated && j < str.Length)
        {
            j++;
            textUI.Apply($"{str.Substring(0, str.Length - j)}..");
            textUI.textUI.ForceMeshUpdate(true);
        }
    }

    /// <summary>
    /// The headgear and tool overlay images are passed by ref because they are created on first
    /// need as children of the main icon and handed back to the caller.
    /// </summary>
    public static void SetGameDefIcon(Image iconUI, ref Image iconUI2, ref Image iconUI3, GameElementDefinition def, bool useSpecificIfPossible, bool showBlack = false)
    {
        if (Game.Ready)
            iconUI.material = Game.I.materialHelper.uiMaterial;
        bool hasHeadgear = def.HasHeadgearIcon;
        bool hasTool = def.HasToolIcon;

        // With no specific icon, or when it is not wanted, the icon falls back to a sprite for the
        // definition type (a trait uses its trait type), both overlays are hidden, and the method
        // returns.
        if (!useSpecificIfPossible || def.SpecificIcon == null)
        {
            if (def.DefType == GameDefinitionType.Trait)
            {
                iconUI.AssignSprite(SpritesHandler.Instance.GetTraitTypeSprite((def as TraitDefinition).TraitType));
            }
            else
                iconUI.AssignSprite(SpritesHandler.Instance.GetGameDefinitionSprite(def.DefType));

            if (!iconUI2.IsNull())
                iconUI2.enabled = false;
            if (!iconUI3.IsNull())
                iconUI3.enabled = false;
            return;
        }

        if (hasHeadgear && iconUI2.IsNull())
        {
            GameObject go = new GameObject($"Headdress");
            Transform t = go.transform;
            t.SetParent(iconUI.transform);
            t.localScale = Vector3.one;
            t.localPosition = Vector3.zero;
            iconUI2 = go.AddComponent<Image>();
            iconUI2.material = Game.I.materialHelper.uiPipsMaterial;
        }

        if (hasTool && iconUI3.IsNull())
        {
            var go = new GameObject($"Tool");
            Transform t = go.transform;
            t.SetParent(iconUI.transform);
            t.localScale = Vector3.one;
            t.localPosition = Vector3.zero;
            iconUI3 = go.AddComponent<Image>();
            iconUI3.material = Game.I.materialHelper.uiPipsMaterial;
        }

        // The black material wins when requested; otherwise the UI material is applied only once
        // the game is ready, so overlays created before then keep the pips material.
        if (showBlack)
        {
            iconUI.material = Game.I.materialHelper.blackMaterial;
            if (hasHeadgear)
                iconUI2.material = Game.I.materialHelper.blackMaterial;
            if (hasTool)
                iconUI3.material = Game.I.materialHelper.blackMaterial;
        }
        else
        {
            if (Game.Ready)
            {
                iconUI.material = Game.I.materialHelper.uiMaterial;
                if (hasHeadgear)
                    iconUI2.material = Game.I.materialHelper.uiMaterial;
                if (hasTool)
                    iconUI3.material = Game.I.materialHelper.uiMaterial;
            }
        }

        // With headgear, the main image shows the background icon and the overlay, raised 4 units,
        // shows the specific icon; the overlay is disabled when that sprite is null.
        if (def.HasHeadgearIcon)
        {
            iconUI.AssignSprite(def.BGIcon);
            iconUI2.AssignSprite(def.SpecificIcon);
            iconUI2.SetActive(true);
            iconUI2.rectTransform.anchoredPosition = Vector2.up * 4;
            iconUI2.enabled = def.SpecificIcon.NotNull();
        }
        else
        {
            iconUI.AssignSprite(def.SpecificIcon);
            if (iconUI2.NotNull())
            {
                iconUI2.SetActive(false);
                iconUI2.enabled = false;
            }
        }

        // A tool icon needs the definition to be a JobDefinition, since the cast throws otherwise;
        // the tool sprite comes from its resForUI and sits at (9, -1).
        if (def.HasToolIcon)
        {
            var tool = ((JobDefinition)def).resForUI.SpecificIcon;
            iconUI3.AssignSprite(tool);
            iconUI3.SetActive(true);
            iconUI3.rectTransform.anchoredPosition = new Vector2(9, -1);
            iconUI3.enabled = tool.NotNull();
        }
        else
        {
            if (iconUI3.NotNull())
            {
                iconUI3.SetActive(false);
                iconUI3.enabled = false;
            }
        }
    }
}
