/*
 * Every title overload ends in SetTitleRaw, and every item overload ends in the private Add. Title
 * overloads first turn an icon name into a sprite through SpritesHandler and a key into text
 * through LocalizationEngine. Items built from a definition take its pretty name as their text
 * when no text is given and the value is not toggled. Add appends to feedbackListUI, wires the
 * click and the button of the item it created, then refreshes the layout.
 */
using System;
using System.Linq;
using Cat.Localization;
using UnityEngine;

// A titled section of information (agepedia pages, recaps, hover details): a title with its icon over a list of
// items, each an icon with a text or a value (a definition, a sprite, a feedback). A new title starts a new
// section (the items are cleared); a section titled with hideIfEmpty shows only while it has items.
// Each added item refreshes the layout, unless skipRefresh is set while many are added.
public class InfoContainerUI : GameUIElement
{
    public ValuedIconUI titleUI;
    public GameFeedbackListUI feedbackListUI;
    public bool skipRefresh;

    private bool hideIfEmpty;

    #region Title
    public void SetTitle(string iconName, string locKey, bool hideIfEmpty = false)
    {
        // A null or empty icon name gives a title with no icon instead of a lookup.
        SetTitle(string.IsNullOrEmpty(iconName) ? null : SpritesHandler.Instance.GetGeneralIcon(iconName), locKey, hideIfEmpty);
    }

    public void SetTitle(string locKey, bool hideIfEmpty = false)
    {
        SetTitle((Sprite)null, locKey, hideIfEmpty);
    }

    public void SetTitle(Sprite icon, string locKey, bool hideIfEmpty = false)
    {
        SetTitleRaw(icon, LocalizationEngine.GetText(locKey), hideIfEmpty);
    }

    public void SetTitleRaw(Sprite icon, string text, bool hideIfEmpty = false)
    {
        // Set before Clear, because Clear's refresh reads it: a hideIfEmpty section is hidden at
        // once and stays hidden until items come.
        this.hideIfEmpty = hideIfEmpty;
        Clear();
        if (titleUI != null)
        {
            titleUI.Assign(icon, default(ToggledInt), LocKey.RAW(text));
        }
    }
    #endregion

    #region Items
    public void AddItem(IGEDFeedback ged, LocKey text = default, int value = 0, Sprite innerSprite = null, Action action = null, Action extra = null)
    {
        // The value stays untoggled, so the text shows (or the name, when no text is given).
        Add(Feedback(ged, text, new ToggledInt(false, value), innerSprite), action, extra);
    }

    public void AddItem(IGEDFeedback ged, int value, LocKey text)
    {
        // Toggled, so the value shows, and a missing text stays missing instead of becoming the
        // definition's name.
        Add(Feedback(ged, text, new ToggledInt(true, value), null));
    }

    public void AddItem(Sprite icon, LocKey text, LocKey tooltip = default, int value = 0)
    {
        Add(new GameElementFeedback(icon, text, tooltip, value));
    }

    public void AddItem(Sprite icon, string locKey)
    {
        AddItem(icon, new LocKey(locKey));
    }

    /// <summary>An icon with a value, shown when toggled (else the text is shown).</summary>
    public void AddItem(Sprite icon, int value, LocKey text, LocKey tooltip, int toggled)
    {
        Add(new GameElementFeedback(icon, new ToggledInt(toggled != 0, value), text, tooltip));
    }

    public void AddItem(GameElementFeedback feedback, bool noDuplicates = false)
    {
        // Add wires an item only when the list's count grows, so an item the list declines gets no
        // actions.
        Add(feedback, null, null, noDuplicates);
    }

    public void AddItemWPrefix(IGEDFeedback ged, LocKey text = default, Sprite innerSprite = null, LocKey prefix = default)
    {
        var feedback = Feedback(ged, text, default, innerSprite);
        // The prefix is added after the name fallback, so a definition given no text reads as the
        // prefix, then its name.
        feedback.text = WithPrefix(prefix, feedback.text);
        Add(feedback);
    }

    public void AddItemWPrefix(Sprite icon, LocKey text, LocKey tooltip = default, Sprite innerSprite = null, LocKey prefix = default)
    {
        Add(new GameElementFeedback(icon, WithPrefix(prefix, text), tooltip, 0) { innerSprite = innerSprite });
    }

    public void AddItemWithAdditionalNumber(IGEDFeedback ged, int number)
    {
        var feedback = Feedback(ged, default, new ToggledInt(true, number), null);
        // Only the number shows; the definition's name moves to the tooltip.
        feedback.text = default;
        feedback.tooltip = LocKey.RAW(ged.GetPrettyName());
        Add(feedback);
    }

    public void AddItemWithCustomLocs(IGEDFeedback ged, LocKey text, LocKey tooltip = default)
    {
        var feedback = Feedback(ged, text, default, null);
        feedback.tooltip = tooltip;
        Add(feedback);
    }

    public void AddIconItem(string iconName, LocKey text, LocKey tooltip = default)
    {
        AddItem(SpritesHandler.Instance.GetGeneralIcon(iconName), text, tooltip);
    }

    public void AddTextItem(LocKey text)
    {
        AddItem((Sprite)null, text);
    }

    public void AddTextItem(string locKey)
    {
        AddTextItem(new LocKey(locKey));
    }

    public void Clear()
    {
        feedbackListUI.Clear();
        RefreshFitters();
    }

    private GameElementFeedback Feedback(IGEDFeedback ged, LocKey text, ToggledInt value, Sprite innerSprite)
    {
        // E.g. no text with an untoggled value gives the pretty name; a toggled value keeps the
        // text, even an empty one.
        return new GameElementFeedback(ged.GDef)
        {
            text = text.Exists || value.toggled ? text : LocKey.RAW(ged.GetPrettyName()),
            value = value,
            innerSprite = innerSprite
        };
    }

    private static LocKey WithPrefix(LocKey prefix, LocKey text)
    {
        // Joins the two texts with one space: texts reading "New" and "Farm" give the raw text
        // "New Farm".
        return prefix.Exists ? LocKey.RAW(prefix.Text + " " + text.Text) : text;
    }

    /// <summary>Adds the item; a click on it calls action, and its button calls extra (or action when alone).</summary>
    private void Add(GameElementFeedback feedback, Action action = null, Action extra = null, bool noDuplicates = false)
    {
        // The count is compared because the list may decline the feedback; only a grown list means
        // Last is the new item.
        int count = feedbackListUI.Count;
        feedbackListUI.Add(feedback, noDuplicates);
        if (feedbackListUI.Count > count)
        {
            ValuedIconUI ui = feedbackListUI.UIItems.Last();
            // With both callbacks, a click runs action and the button runs extra; with action
            // alone, a click does nothing and the button runs action.
            ui.OnClick = extra != null ? action : null;
            Action buttonAction = extra ?? action;
            if (ui.actionButton != null)
            {
                ui.actionButton.action = buttonAction;
                ui.actionButton.SetActive(buttonAction != null);
            }
        }
        // While skipRefresh is set, the layout is not rebuilt until RefreshFitters is called.
        if (!skipRefresh) RefreshFitters();
    }
    #endregion

    public bool ShowIf(bool choice)
    {
        // Returns its argument, so a caller can show the section and test the same condition in
        // one expression.
        Show(choice);
        return choice;
    }

    public void RefreshFitters()
    {
        if (hideIfEmpty) Show(feedbackListUI.Count > 0);
        // The layout is only rebuilt while the element is active and has a RectTransform.
        if (isActiveAndEnabled && RectTr != null) RectTr.RefreshLayout();
    }
}
