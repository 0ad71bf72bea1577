/*
 * Shows unlock notifications one at a time from a queue, where each entry pairs a definition with
 * its kind of unlock. Showing an entry fills the preview, type icons, an eventopedia button,
 * optional mechanic info and a localized headline, plays a sound and picks the panel graphics.
 * Callers enqueue entries, then show them directly or run ShowQueueCO to wait for the queue to be
 * worked through. While entries remain, closing the message shows the next one instead, so the
 * panel stays open until the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;


public class UnlockMessage : MessagePanel
{
    static UnlockMessage _instance;
    public static UnlockMessage I => _instance;

    class Unlock
    {
        public GameElementDefinition def;
        public UnlockMessageType type;
        public Unlock(GameElementDefinition def, UnlockMessageType type)
        {
            this.def = def;
            this.type = type;
        }
    }
    /// <summary>
    /// First in, first out; a definition appears at most once while it is waiting.
    /// </summary>
    Queue<Unlock> unlockQueue = new Queue<Unlock>();
    public GameElementPreview preview;
    public TextUI unlockTextUI;
    public ValuedIconUI[] defTypeIconUIs;
    public ValuedIconUI relatedHintsNumber;
    public ActionButton agepediaButton;
    public GameObject infoGo;
    public TextUI infoTextUI;
    public SelectableFocusGroup FocusGroup;
    public Image backPanel;
    public Image botBg;
    public Image topBg;
    public UnlockGraphicsData graphicsForUnlock;
    public UnlockGraphicsData graphicsForOthers;
    public Action onConfirmUnlock;
    /// <summary>
    /// Set by ShowQueueCO on request; while it is set, reaching the end of the queue clears this
    /// flag instead of closing the panel.
    /// </summary>
    bool laterClosing;
    /// <summary>
    /// Stops a second ShowQueueCO from starting while one is still waiting.
    /// </summary>
    bool alreadyShowing;
    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public void ClearQueue()
    {
        unlockQueue.Clear();
    }
    /// <summary>
    /// Shows the entry at once only when the panel is hidden; if the panel is already open, the
    /// entry waits and CloseMessage shows it later.
    /// </summary>
    public void EnqueueAndShowUnlock(GameElementDefinition def, UnlockMessageType type)
    {
        if (Config.IN_TUTORIAL_SCENE)
        {
            return;
        }
        EnqueueUnlock(def, type);
        if (!IsShown())
        {
            ShowNextInQueue();
        }
    }

    public void EnqueueUnlock(GameElementDefinition def, UnlockMessageType type)
    {
        if (TConfig.I.SkipUnlockMessages)
        {
            return;
        }
        if (Config.IN_TUTORIAL_SCENE)
        {
            return;
        }
        if (DConfig.I.unlockVerbose) Debug.Log($"[Unlock] Enqueue unlock {type} for def {def.name}");
        // Duplicates are checked only against entries still waiting, so a definition that has
        // already been shown can be enqueued again.
        foreach (var qdef in unlockQueue)
        {
            if (qdef.def == def)
                return; // we already enqueued the target def, avoid doing it twice
        }
        unlockQueue.Enqueue(new Unlock(def, type));
    }

    public void ShowNextInQueue()
    {
        if (unlockQueue.Count == 0)
        {
            return;
        }
        if (DConfig.I.unlockVerbose) Debug.Log($"[Unlock] We have in queue: {unlockQueue.Count}");
        var unlock = unlockQueue.Dequeue();

        if (DConfig.I.unlockVerbose) Debug.Log($"[Unlock] Showing unlock {unlock.def}");

        StaticInput.AddToStackAndFocus(FocusGroup);


        // Opens the menu when it is hidden or sits above local y 250; otherwise the open panel
        // just wobbles to mark the new entry.
        if (!IsShown() || transform.localPosition.y > 250)
        {
            OpenMenu(false);
        }
        else
        {
            WobbleInTheMiddle();
        }

        preview.SetPreview(unlock.def, false, false);

        foreach (var defTypeIconUI in defTypeIconUIs)
        {
            defTypeIconUI.Assign(unlock.def.DefType);
        }
        agepediaButton.SetActive(EventopediaSectionButtons.CanSeeInAgepedia(unlock.def, out _));
        agepediaButton.action = delegate
        {
            Game.I.eventopedia.MakeAppearAndShowInfoFor(unlock.def);
        };
        // The info block appears only for mechanic definitions: fixed text for event and building
        // unlocking icons, and the definition's own info string otherwise.
        infoGo.SetActiveFast(unlock.def.DefType == GameDefinitionType.MechanicDefinition);
        if (unlock.def.DefType == GameDefinitionType.MechanicDefinition)
        {
            var mechUIT = (unlock.def as MechanicDefinition).UnlockingIconType;
            if (mechUIT == GameDefinitionType.EventDefinition)
            {
                infoTextUI.Text = LocalizationEngine.GetText("unlock_memory_eventgroup_info");
            }
            else if (mechUIT == GameDefinitionType.BuildingDefinition)
            {
                infoTextUI.Text = LocalizationEngine.GetText("unlock_memory_building_info");
            }
            else
            {
                infoTextUI.Text = unlock.def.InfoString;
            }
        }



        string unlockKey = string.Empty;
        string[] args = Array.Empty<string>();
        // Reveal and Unlocked can use a type-specific key, and Mastery passes the next mastery
        // level, so a reached level of 2 shows 3. Any other type leaves the key empty.
        switch (unlock.type)
        {
            case UnlockMessageType.Reveal:
                Game.I.audioController.Play("ui_fanfare");
                unlockKey = "unlock_revealed";
                unlockKey = OverrideWithSpecific(unlock, unlockKey);
                break;
            case UnlockMessageType.Unlocked:
                Game.I.audioController.Play("ui_memory");
                unlockKey = "unlock_unlocked";
                unlockKey = OverrideWithSpecific(unlock, unlockKey);
                break;
            case UnlockMessageType.Research:
                Game.I.audioController.Play("ui_fanfare");
                unlockKey = "unlock_researched";
                break;
            case UnlockMessageType.Unseal:
                Game.I.audioController.Play("ui_fanfare");
                unlockKey = "unlock_unsealed";
                break;
            case UnlockMessageType.Mastery:
                Game.I.audioController.Play("ui_fanfare");
                unlockKey = "unlock_mastery";
                args = new string[] { (Game.I.elderDefinitionHandler.AdditionalSavedDataForCurrent.reachedMasteryLevel + 1).ToString() };
                break;
            default:
                break;
        }
        unlockTextUI.Text = LocalizationEngine.GetText(unlockKey, args);
        SetGraphicsFor(unlock.type);
    }

    void SetGraphicsFor(UnlockMessageType unlockType)
    {
        var graphics = unlockType == UnlockMessageType.Unlocked ? graphicsForUnlock : graphicsForOthers;
        backPanel.sprite = graphics.backPanelSprite;
        botBg.color = graphics.botBgColor;
        topBg.color = graphics.topBgColor;
    }


    /// <summary>
    /// Appends the lower-cased definition type to the key and uses it only if localization has it,
    /// so a revealed BuildingDefinition tries unlock_revealed_buildingdefinition and falls back to
    /// unlock_revealed.
    /// </summary>
    string OverrideWithSpecific(Unlock unlock, string key)
    {
        string dType = unlock.def.DefType.ToString().ToLower();
        string specificKey = $"{key}_{dType}";
        if (LocalizationEngine.HasKey(specificKey))
        {
            key = specificKey;
        }
        return key;
    }

    public override void CloseMessage(bool forceClear = false)
    {
        // The confirm callback runs once and is cleared first, so it fires on the first close
        // whether or not more entries follow.
        if (onConfirmUnlock != null)
        {
            onConfirmUnlock.Trigger();
            onConfirmUnlock = null;
        }

        // forceClear skips the remaining entries without removing them from the queue.
        if (unlockQueue.Count > 0 && !forceClear)
        {
            if (DConfig.I.unlockVerbose) Debug.Log($"[Unlock] ShowNextInQueue as the message has {unlockQueue.Count} more");
            ShowNextInQueue();
        }
        else
        {
            // In later-closing mode, the end of the queue only clears the flag, which releases
            // ShowQueueCO; the panel stays open until a later CloseMessage closes it.
            if (laterClosing)
            {
                if (DConfig.I.unlockVerbose) Debug.Log($"[Unlock] Removed laterClosing");
                laterClosing = false;
                return;
            }
            if (DConfig.I.unlockVerbose) Debug.Log($"[Unlock] Actual closing");
            base.CloseMessage(forceClear);
        }
    }

    /// <summary>
    /// Shows the queue and yields until it is done: in later-closing mode until the last entry is
    /// confirmed, otherwise until the panel is no longer shown. Returns at once if another run is
    /// active or the queue is empty.
    /// </summary>
    public IEnumerator ShowQueueCO(bool laterClosing = false)
    {
        if (alreadyShowing)
        {
            yield break;
        }

        if (unlockQueue.Count == 0)
        {
            yield break; // nothing in queue
        }
        alreadyShowing = true;
        this.laterClosing = laterClosing;
        ShowNextInQueue();
        if (laterClosing)
        {
            while (this.laterClosing)
            {
                yield return null;
            }
        }
        else
        {
            while (IsShown())
            {
                yield return null;
            }
        }
        alreadyShowing = false;
    }
}
