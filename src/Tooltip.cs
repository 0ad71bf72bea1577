/*
 * Shows tooltip text for a hovered element. StartHover stores the element and texts, resets the
 * timer and asks the AutoHidingGUI added in Initialise to show the tooltip. Once
 * timeForAdditionalInfo seconds pass, Update appends the extra text in gray, once per hover.
 * CheckLimits sizes the box and then lets the hoverer place it near the element. StopHover clears
 * the element, so IsNotHovering lets AutoHidingGUI hide the box; Initialise must run before
 * anything uses autoHidingGUI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : GameUIElement
{
    [HeaderAttribute("Rreferences")] 
    public TextUI textUI;
    public Image bgUI;

    [HeaderAttribute("Params")] public float timeForAdditionalInfo = 1f;

    /// <summary>
    /// Starts false, so ShowText does nothing until HideText has run once.
    /// </summary>
    private bool _hidden = false;
    private float timeOn = 0f;
    private AutoHidingGUI autoHidingGUI;
    private bool shownAdditionalInfo = false;
    public Vector3 defaultOffset = new Vector3(16, 16, 0);
    public bool followMouse;
    public Hoverer hoverer;

    public FloatOption DelayOption = new FloatOption(0, 9);
    private GameVisualElement hoveringOverElement;
    
    void ShowText()
    {
        if (_hidden == false)
        {
            return;
        }

        _hidden = false;
        
        bgUI.enabled = true;
        textUI.Show();
    }
    void HideText()
    {
        if (_hidden == true)
        {
            return;
        }

        _hidden = true;

        bgUI.enabled = false;
        textUI.Hide();
    }

    public override void Hide()
    {
        HideText();
    }

    public override void Show()
    {
        ShowText();
    }

    /// <summary>
    /// The box is re-measured only while it is shown; otherwise AutoHidingGUI's OnShow runs
    /// CheckLimits later.
    /// </summary>
    private void SetText(string s)
    {
        textUI.Text = s;

        if (IsShown())
        {
            CheckLimits();
        }
    }

    public int desiredMaxWidth = 260;
    private string baseText = "";
    private string additionalText = "";

    public void Initialise()
    {
        textUI.Text = "";
        // Each call adds another AutoHidingGUI component, wired so it hides once IsNotHovering
        // returns true.
        autoHidingGUI = gameObject.AddComponent<AutoHidingGUI>();
        autoHidingGUI.CheckHideCallback = IsNotHovering;
        autoHidingGUI.guiElement = this;
        autoHidingGUI.shownInMenu = true;

        autoHidingGUI.ShowingOff();

        autoHidingGUI.OnShow += CheckLimits;

        // Sets the global appear delay to 0.15 s per step, so a value of 4 gives 0.6 s.
        DelayOption.onSet += () => { GConfig.I.autoHidingAppearDelay = 0.15f * DelayOption.Value; };
    }

    public void Update()
    {
        // The flag is set even when there is no extra text, so the timer stops until the next
        // hover resets it.
        if (!shownAdditionalInfo)
        {
            timeOn = timeOn + Time.deltaTime;
            if (timeOn > timeForAdditionalInfo)
            {
                shownAdditionalInfo = true;
                if (!string.IsNullOrEmpty(additionalText))
                {
                    SetText(baseText + "\n" + additionalText.HTMLColor("#C0C0C0"));
                }
            }
        }
    }

    string RectToStr()
    {
        return uiRectTr.rect.width + " x " + uiRectTr.rect.height;
    }

    void CheckLimits()
    {
        // Nothing is measured or placed while no element is hovered.
        if (hoveringOverElement.IsNull())
        {
            return;
        }

        ContentSizeFitter boxFitter = uiRectTr.GetComponent<ContentSizeFitter>();
        // The first refresh in MinSize mode measures the text's natural width.
        boxFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;

        UIUtils.RefreshFitter(boxFitter);

        // Example with desiredMaxWidth 260: a natural width of 180 keeps MinSize, while 400 fixes
        // the width at 260 so the text wraps; the second refresh then applies the chosen mode.
        if (uiRectTr.rect.width < desiredMaxWidth)
        {
            boxFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;
        }
        else
        {
            boxFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            uiRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, desiredMaxWidth);
        }

        
        UIUtils.RefreshFitter(boxFitter);

        // The hoverer is placed only after the size is final, so its limit check uses the new
        // rect.
        hoverer.hoverTransform = hoveringOverElement.transform;
        hoverer.CheckLimits();
    }

    public void SetEnabled(bool choice)
    {
        if (choice == true)
        {
            if(verbose)Debug.Log("tooltip: SET ENABLED!");
            autoHidingGUI.StartChecking();
            gameObject.SetActiveFast(true);
        }
        else
        {
            if(verbose)Debug.Log("tooltip: SET DISABLED!");
            autoHidingGUI.StopChecking();
            HideText();
            gameObject.SetActiveFast(false);
        }
    }

    public void StartHover(GameVisualElement e, string baseText, string additionalText = "")
    {
        // A null element or empty base text is ignored, leaving the current tooltip as it is.
        if (e.IsNull())
        {
            return;
        }

        if (string.IsNullOrEmpty(baseText))
        {
            return;
        }

        if(verbose)Debug.Log("Tooltip: hovering over " + e.name + "\ntext: " + baseText + "\nadditional: " + additionalText, e.gameObject);
        
        hoveringOverElement = e;
        // The element's hoveringTP flag is set here and cleared in StopHover_OnElement.
        e.hoveringTP = true;
        this.baseText = baseText;
        this.additionalText = additionalText;

        // The timer and the extra-text flag are reset on every hover and every RefreshTooltip, so
        // the extra-text delay starts over.
        timeOn = 0f;
        SetText(this.baseText);
        autoHidingGUI.ShowingOn();
        shownAdditionalInfo = false;

    }

    /// <summary>
    /// Re-runs StartHover with the stored values; with no hovered element, StartHover returns at
    /// once.
    /// </summary>
    public void RefreshTooltip()
    {
        StartHover(hoveringOverElement, baseText, additionalText);
    }

    public void StopHover_OnElement(GameVisualElement e)
    {
        if (hoveringOverElement.IsNull())
        {
            return;
        }

        // Only the element currently hovered can end the hover, so a late stop from an element
        // hovered earlier has no effect.
        if (hoveringOverElement != e)
        {
            return;
        }

        if(verbose)Debug.Log("Tooltip: stop hovering over " + hoveringOverElement.name);

        // autoHidingGUI is missing until Initialise has run.
        if (autoHidingGUI)
        {
            autoHidingGUI.ShowingOff();
        }
        hoveringOverElement = null;
        e.hoveringTP = false;
        
        Game.I.cursorGui.ExitSmallCursor(this);
    }

    /// <summary>
    /// Unity's object-to-bool conversion makes a destroyed element count as not hovering too.
    /// </summary>
    public bool IsNotHovering()
    {
        return !hoveringOverElement;
    }
}
