/*
 * Initialise runs once: it hides the three templates and sets up the traits area. Each method that
 * spawns children calls it first, and each clone is activated right after it is instantiated.
 * Notifications are matched by sprite and scale gems by Resource, and each group keeps its spawned
 * UI in a collection. CheckWholeShow reads those collections to decide whether the main pivot
 * shows at all. Pop-ups are not tracked and destroy themselves once they finish rising.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The information that floats over a building, creature or terrain of the world: its name, its notification icons
// (with turns or counts), the scale gems it produces, its traits, its food bar, a temporary state warning and the
// pop-ups of what just happened to it. Clicking it runs the callback it was given (e.g. picking a creature).
public class GameElementInfoUI : InteractableUIElement
{
    // The icon of a temporary state (a terrain about to be damaged, destroyed, cleared...), shown by RefreshTempWarning
    [Serializable]
    public class TemporaryIcon
    {
        public Sprite sprite;
        /// <summary>
        /// A null sprite means no temporary state, so Set(null) clears the state just as Unset
        /// does.
        /// </summary>
        public bool IsSet => sprite != null;
        public void Set(Sprite s) { sprite = s; }
        public void Unset() { sprite = null; }
    }

    /// <summary>
    /// One entry per sprite: turns counts the days left, count the stacks beyond the first, and
    /// temporary makes it leave at the next new day.
    /// </summary>
    private class Notification
    {
        public Sprite icon;
        public int turns;
        public int count;
        public bool temporary;
        public ValuedIconUI ui;
    }

    public GameObject MainPivotGO;
    public GameObject namePivotGO;
    public TextUI nameUI;
    public TraitsAreaUI traitsAreaUI;
    public Transform notificationsPivotTr;
    public ValuedIconUI notificationPrefab;
    public Transform gemsPivotTr;
    public ValuedIconUI gemPrefab;
    public StateBarUI barStateUI;
    public GameObject hoverInfoGO;
    public GameObject temporaryInfoGO;
    public Image tempWarningImage;
    public Transform popupPivotTr;
    public ValuedIconUI popupPrefab;
    public float popupPeriod = 1.5f;
    public float popupRise = 16f;
    public TemporaryIcon TemporaryStateIcon = new TemporaryIcon();

    [NonSerialized] private List<Notification> notifications = new List<Notification>();
    [NonSerialized] private Dictionary<Resource, ValuedIconUI> scaleGems = new Dictionary<Resource, ValuedIconUI>();
    [NonSerialized] private Action callback;
    [NonSerialized] private bool initialised;

    public void Initialise()
    {
        // Many public methods call Initialise before spawning children, so this guard keeps the
        // setup from running more than once.
        if (initialised) return;
        initialised = true;
        // Templates are hidden, and each clone made from them is activated explicitly.
        if (notificationPrefab != null) notificationPrefab.SetActive(false);
        if (gemPrefab != null) gemPrefab.SetActive(false);
        if (popupPrefab != null) popupPrefab.SetActive(false);
        if (traitsAreaUI != null) traitsAreaUI.Initialise();
        HideTemporaryInfo();
        RefreshTempWarning();
    }

    public void SetFollowing(Transform targetTr, Vector3 offset, bool noStep = false)
    {
        Initialise();
        // Adds the follower component on first use and reuses it afterwards.
        this.GetOrAddComponent<FollowTransformUI>().SetFollowing(targetTr, offset, noStep);
    }

    #region Name
    public void SetName(string n)
    {
        nameUI.Text = n;
    }

    public void HideName()
    {
        namePivotGO.SetActive(false);
    }
    #endregion

    #region Whole
    public void CheckWholeShow(bool withTraits = false, bool withName = false)
    {
        namePivotGO.SetActive(withName);
        // Traits show only when asked for and present. The main pivot stays on if anything at all
        // is visible; for example, a lone gem keeps it on even with the name and traits off.
        bool showsTraits = withTraits && traitsAreaUI.HasTraits();
        traitsAreaUI.gameObject.SetActive(showsTraits);
        bool any = withName || showsTraits || notifications.Count > 0 || scaleGems.Count > 0
                   || TemporaryStateIcon.IsSet || (barStateUI != null && barStateUI.gameObject.activeSelf);
        MainPivotGO.SetActive(any);
    }

    public void ShowHoverInfo(bool choice)
    {
        if (hoverInfoGO != null) hoverInfoGO.SetActive(choice);
        // Hovering shows the name but never the traits, because withTraits is passed as false.
        CheckWholeShow(false, choice);
    }

    public void ShowTemporaryInfo()
    {
        if (temporaryInfoGO != null) temporaryInfoGO.SetActive(true);
    }

    public void HideTemporaryInfo()
    {
        if (temporaryInfoGO != null) temporaryInfoGO.SetActive(false);
    }
    #endregion

    #region Callback
    public void SetCallback(Action action)
    {
        callback = action;
    }

    public void UnsetCallback()
    {
        callback = null;
    }

    public override void Activate()
    {
        base.Activate();
        // The callback runs after the base activation; with none set, only the base runs.
        callback?.Invoke();
    }
    #endregion

    #region Notifications
    public void AddNotification(NotificationType type, bool temporary = false)
    {
        // The general icon is looked up by the enum value's name, with no turn count.
        AddNotification(Game.I.spritesHandler.GetGeneralIcon(type.ToString()), 0, temporary);
    }

    public void AddNotification(Sprite icon, int turns = 0, bool temporary = false, bool countAllowed = false)
    {
        Initialise();
        // Matching by sprite means a repeated icon updates the existing notification instead of
        // adding a second one.
        var n = notifications.Find(x => x.icon == icon);
        if (n == null)
        {
            n = new Notification { icon = icon, ui = Instantiate(notificationPrefab, notificationsPivotTr) };
            n.ui.SetActive(true);
            n.ui.SetIcon(icon);
            notifications.Add(n);
        }
        else if (countAllowed)
        {
            // Without countAllowed, a repeat only refreshes turns and temporary; with it, each
            // repeat adds a stack.
            n.count++;
        }
        // The latest call overwrites turns and temporary, even on a stacked notification.
        n.turns = turns;
        n.temporary = temporary;
        RefreshNotification(n);
    }

    private void RefreshNotification(Notification n)
    {
        n.ui.HideText();
        // With stacks, the badge shows the total (count + 1, so one repeat shows 2); otherwise it
        // shows the turns, and 0 turns shows no number.
        int shown = n.count > 0 ? n.count + 1 : n.turns;
        if (shown > 0)
        {
            n.ui.SetNumber(shown);
            n.ui.ShowText();
        }
    }

    public void RemoveNotification(Sprite icon)
    {
        var n = notifications.Find(x => x.icon == icon);
        if (n == null) return;
        // A stacked notification loses one stack per removal and is destroyed only when none are
        // left: a badge showing 3 needs three removals.
        if (n.count > 0)
        {
            n.count--;
            RefreshNotification(n);
            return;
        }
        notifications.Remove(n);
        Destroy(n.ui.gameObject);
    }

    public void RemoveAllNotifications()
    {
        foreach (var n in notifications) Destroy(n.ui.gameObject);
        notifications.Clear();
    }

    // The notifications of the day that passed leave; those that last some turns count one down.
    public void StartNewDayTriggerPendingNotifications()
    {
        // Iterates backwards so that RemoveAt does not skip the next entry.
        for (int i = notifications.Count - 1; i >= 0; i--)
        {
            var n = notifications[i];
            // Temporary entries and those on their last turn leave. An entry with 0 turns has no
            // countdown and stays.
            if (n.temporary || n.turns == 1)
            {
                notifications.RemoveAt(i);
                Destroy(n.ui.gameObject);
                continue;
            }
            // For example, 3 turns become 2 and the badge updates.
            if (n.turns > 1) n.turns--;
            RefreshNotification(n);
        }
    }
    #endregion

    #region Scale gems
    public void AddScaleGem(Resource gem)
    {
        Initialise();
        // Each Resource shows once; null and repeated gems are ignored. The badge shows the
        // resource's max.
        if (gem == null || scaleGems.ContainsKey(gem)) return;
        var ui = Instantiate(gemPrefab, gemsPivotTr);
        ui.SetActive(true);
        ui.SetIcon(gem.type.SpecificIcon);
        ui.SetNumber(gem.max);
        scaleGems[gem] = ui;
    }

    public void RemoveScaleGem(Resource gem)
    {
        if (gem == null || !scaleGems.TryGetValue(gem, out var ui)) return;
        scaleGems.Remove(gem);
        Destroy(ui.gameObject);
    }

    public void ClearScaleGems()
    {
        foreach (var ui in scaleGems.Values) Destroy(ui.gameObject);
        scaleGems.Clear();
    }
    #endregion

    #region Traits
    public void SetTraits(IEnumerable<ParameterizedTrait> traits)
    {
        traitsAreaUI.AssignTraits(traits);
    }

    public void AddTrait(ParameterizedTrait trait)
    {
        traitsAreaUI.AddTrait(trait);
    }

    public void RemoveTrait(ParameterizedTrait trait)
    {
        traitsAreaUI.RemoveTrait(trait);
    }

    public void ShowTraits()
    {
        traitsAreaUI.Show();
    }

    public void HideTraits()
    {
        traitsAreaUI.Hide();
    }
    #endregion

    #region Food bar
    public void SetBarState(int fed, bool hasFood)
    {
        // The bar has one segment per configured food turn, is filled up to fed, and turns red
        // when there is no food.
        barStateUI.SetupNumber(GConfig.I.foodTurns);
        barStateUI.SetValue(fed);
        barStateUI.SetColor(hasFood ? Color.white : Color.red);
    }

    public void ShowBarState(bool choice)
    {
        barStateUI.gameObject.SetActive(choice);
    }
    #endregion

    #region Temporary warning and pop-ups
    public void ApplyTempWarning(Sprite icon)
    {
        TemporaryStateIcon.Set(icon);
        RefreshTempWarning();
    }

    public void RefreshTempWarning()
    {
        if (tempWarningImage == null) return;
        tempWarningImage.sprite = TemporaryStateIcon.sprite;
        tempWarningImage.SetActive(TemporaryStateIcon.IsSet);
    }

    public void PopupTempPivot(GameElementFeedback feedback)
    {
        Initialise();
        var popup = Instantiate(popupPrefab, popupPivotTr);
        popup.SetActive(true);
        popup.SetIcon(feedback.sprite);
        popup.SetText(feedback.text.Text);
        // The coroutine runs on Game, so it continues if this object is disabled. Each frame it
        // checks that the popup still exists.
        Game.I.StartCoroutine(PopupCO(popup));
    }

    private IEnumerator PopupCO(ValuedIconUI popup)
    {
        Vector3 start = popup.transform.localPosition;
        // The popup rises popupRise units over popupPeriod seconds (16 units over 1.5 s by
        // default) and stops early if it has been destroyed.
        for (float t = 0f; t < 1f && popup != null; t += Time.deltaTime / popupPeriod)
        {
            popup.transform.localPosition = start + Vector3.up * (popupRise * t);
            yield return null;
        }
        // The null check covers a popup that was destroyed along with its parent in the meantime.
        if (popup != null) Destroy(popup.gameObject);
    }
    #endregion
}
