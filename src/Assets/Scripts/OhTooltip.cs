/*
 * Shows a hover tooltip for a UI element, driven by pointer enter and exit events and by the
 * component being disabled. The content comes from a feedback source when one is present and
 * unlocked. Otherwise it comes from a localized key, with plain text as the fallback. While a
 * controller is active and the OS mouse is still, events that do not come from the controller are
 * ignored, so stray pointer events neither open nor close tooltips. Exit also runs on disable, so
 * a hidden element leaves no tooltip open.
 */
using System;
using System.Dynamic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cat.Localization;
using static StaticInput;
using static StringExtensions;
using static MonoExtensions;
using static GameUIElement;
using static IGEDFeedback;
using static Game;
using static InputFocusGroupNonGeneric;


public class OhTooltip : GameUIElement, IPointerEnterHandler, IPointerExitHandler
{
    public string key;
    
    public GameElementDefinition def;
    public InfoType Info;
    public string text;
    private Ref<IGEDFeedback> _fed;

    /// <summary>
    /// Returns an explicitly set source, or falls back to def when none was set.
    /// </summary>
    public IGEDFeedback Fed
    {
        get => _fed.isSet ? _fed.reference : def;
        set => _fed.Set(value);
    }

    /// <summary>
    /// Uses the raw text field when the key is empty or unknown to localization, and the localized
    /// string otherwise.
    /// </summary>
    protected string Text => key.IsNullOrEmpty() || !LocalizationEngine.HasKey(key) ? text : LocalizationEngine.GetText(key);
    /// <summary>
    /// The secondary line is looked up under the key with a tp_ prefix, so key quit reads tp_quit.
    /// </summary>
    protected string AdditionalText => LocalizationEngine.GetTextOrNone($"tp_{key}");

    public Action onRefresh;

    protected void Enter(BaseEventData baseEvent)
    {
        // Failures in the controller filter are only logged, and the tooltip still proceeds.
        try
        {
            if (Game.Ready && !Game.I.cursorGui.OSMouseIsMoving && CurrentInputSystem == InputSystem.Controller && !baseEvent.IsEventDataController()) return;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Caught on tooltip: "+e);
        }
        if (verbose) Debug.Log($"ENABLED? {Fed} {enabled}");
        if (!enabled) return;
        if (verbose) Debug.Log($"ENTER TOOLTIP {Fed}");
        onRefresh.Trigger();
        // A missing or locked source falls back to the key-based text and its secondary line.
        if (Fed == null || !Fed.IsUnlocked())
        {
            if (!enabled) return;
            
            if (verbose) Debug.Log("ENTER TOOLTIP "+Text);
            
            Game.I.toolTipPopUp.StartHover(this, Text, AdditionalText);
        }
        else
        {
            // Name shows the pretty name with the description beneath it, and Description shows
            // only the description; any other InfoType throws.
            switch (Info)
            {
                case InfoType.Name:
                    Game.I.toolTipPopUp.StartHover(this, Fed.GetPrettyName(), Fed.GetDescription());
                    break;
                    
                case InfoType.Description:
                    Game.I.toolTipPopUp.StartHover(this, Fed.GetDescription(), "");
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// A missing key disables the component and clears the text, so later Enter calls return early.
    /// </summary>
    public void AssignLocKey(LocKey locKey)
    {
        if (locKey.Exists)
        {
            enabled = true;
            text = locKey.Text;
        }
        else
        {
            enabled = false;
            text = string.Empty;
        }
    }
    
    void OnDisable()
    {
        Exit(null);
    }

    protected void Exit(BaseEventData baseEvent)
    {
        try
        {
            // The whole exit path is wrapped, so errors while hiding are only logged; nothing is
            // hidden in a test scene.
            if (Game.Ready && !Game.I.cursorGui.OSMouseIsMoving && CurrentInputSystem == InputSystem.Controller && !baseEvent.IsEventDataController()) return;
            if (verbose) Debug.Log("EXIT TOOLTIP "+Text);
            if (Game.I && !Game.I.TEST_SCENE)
            {
                Game.I.toolTipPopUp.StopHover_OnElement(this);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Caught on tooltip: "+e);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Enter(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Exit(eventData);
    }
}
