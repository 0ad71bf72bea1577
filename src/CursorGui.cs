using System;
using System.Collections;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

// The game's drawn cursor: it follows the mouse, or the controller's focus (moved by the focus groups), and shows
// what hovering does (activate, build, repair... set by the element entered, reset when it is exited), a small
// cursor beside it (agepedia, pulse), and short texts popped by the game ("can't do that").
public class CursorGui : GameUIElement
{
    public RectTransform tr;
    public Image cursorImage;
    public Image iconImage;
    public Sprite[] cursorSprites = new Sprite[0];
    public Image smallCursorImage;
    public Sprite[] smallCursorSprites = new Sprite[0];
    public TextUI popTextUI;
    public float popTextPeriod = 1.5f;

    /// <summary>Set while the controller drives the game without a cursor (the grid's own focus shows it).</summary>
    public bool hiddenForController;

    /// <summary>Where the controller's software mouse stands (screen point), kept on the cursor while the focus moves it.</summary>
    public Vector3 SoftwareMousePosition { get; private set; }

    private UnityEngine.Object cursorOwner;
    private UnityEngine.Object smallCursorOwner;
    private Vector3 lastMousePosition;
    private bool mouseIsMoving;
    private Coroutine popTextCO;

    /// <summary>Whether the mouse moved this frame.</summary>
    public bool MouseIsMoving => mouseIsMoving;

    /// <summary>Whether the system's mouse moves (past the game's movement threshold).</summary>
    public bool OSMouseIsMoving => StaticInput.IsMouseMoving();

    public void Initialise()
    {
        if (tr == null) tr = RectTr;
        lastMousePosition = Input.mousePosition;
        ResetToDefault();
        CheckHiding();
    }

    public void Update()
    {
        Vector3 mouse = Input.mousePosition;
        mouseIsMoving = mouse != lastMousePosition;
        lastMousePosition = mouse;
        if (mouseIsMoving && StaticInput.CurrentInputSystem != InputSystem.Controller && tr != null)
        {
            tr.anchoredPosition = UIUtils.ScreenToUIPoint(mouse);
        }
    }

    /// <summary>The cursor shows unless the controller plays without it.</summary>
    public void CheckHiding()
    {
        Show(!(hiddenForController && StaticInput.CurrentInputSystem == InputSystem.Controller));
    }

    #region Position
    /// <summary>Puts the cursor on a point of the UI's world (the UI camera's).</summary>
    public override void SetPos(Vector3 p, bool moving = false)
    {
        tr.position = p;
    }

    /// <summary>Puts the cursor over a point of the game's world.</summary>
    public void FollowPosFromUI(Vector3 worldPos)
    {
        UIUtils.FollowPosFromUI(tr, worldPos, true, false);
    }

    public void UpdateSoftwareAnalogMousePositionWhereCursorIs()
    {
        UIUtils.SetupCameras();
        SoftwareMousePosition = RectTransformUtility.WorldToScreenPoint(UIUtils.uiCamera, tr.position);
    }

    /// <summary>Moves from start to the target (asked every frame, as it may move) over the period, giving each point to onStep.</summary>
    public IEnumerator ActionCO(Action<Vector3> onStep, float period, Vector3 start, Func<Vector3> target)
    {
        for (float t = 0; t < 1f; t += period > 0 ? Time.deltaTime / period : 1f)
        {
            onStep(Vector3.Lerp(start, target(), t));
            yield return null;
        }
        onStep(target());
    }
    #endregion

    #region Cursor types
    public void EnterCursor(UnityEngine.Object owner, CursorType type, Sprite icon = null)
    {
        cursorOwner = owner;
        SetCursor(type, icon);
    }

    public void ExitCursor(UnityEngine.Object owner)
    {
        if (cursorOwner != owner) return;
        cursorOwner = null;
        SetCursor(CursorType.DEFAULT, null);
    }

    public void EnterSmallCursor(SmallCursorType type, UnityEngine.Object owner)
    {
        smallCursorOwner = owner;
        if (smallCursorImage == null) return;
        int i = (int)type;
        smallCursorImage.sprite = i < smallCursorSprites.Length ? smallCursorSprites[i] : null;
        smallCursorImage.enabled = smallCursorImage.sprite != null;
    }

    public void ExitSmallCursor(UnityEngine.Object owner)
    {
        if (smallCursorOwner != owner) return;
        smallCursorOwner = null;
        if (smallCursorImage != null) smallCursorImage.enabled = false;
    }

    public void ResetToDefault()
    {
        cursorOwner = null;
        smallCursorOwner = null;
        SetCursor(CursorType.DEFAULT, null);
        if (smallCursorImage != null) smallCursorImage.enabled = false;
    }

    private void SetCursor(CursorType type, Sprite icon)
    {
        int i = (int)type;
        if (cursorImage != null && i < cursorSprites.Length && cursorSprites[i] != null) cursorImage.sprite = cursorSprites[i];
        if (iconImage != null)
        {
            iconImage.sprite = icon;
            iconImage.enabled = icon != null;
        }
    }
    #endregion

    /// <summary>Pops a short localized text by the cursor.</summary>
    public void PopText(string locKey)
    {
        if (popTextUI == null) return;
        popTextUI.Text = LocalizationEngine.GetText(locKey);
        popTextUI.SetActive(true);
        if (popTextCO != null) StopCoroutine(popTextCO);
        if (isActiveAndEnabled) popTextCO = StartCoroutine(HidePopTextCO());
    }

    private IEnumerator HidePopTextCO()
    {
        yield return new WaitForSeconds(popTextPeriod);
        popTextUI.SetActive(false);
        popTextCO = null;
    }

    /// <summary>Hides the cursor and all it shows (the end of the game's screens).</summary>
    public void HideAllGUI()
    {
        ResetToDefault();
        if (popTextUI != null) popTextUI.SetActive(false);
        Hide();
    }
}
