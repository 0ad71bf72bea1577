/*
 * Shows the selected save slot's profile stats and current run progress, and handles the play,
 * back, delete and reset-tutorial buttons. The someActionPerformed flag makes each button ignore
 * presses until the current flow clears it. Opening the menu clears the flag. The delete flows
 * clear it in OnEndDeleteFlow, which they subscribe to the high-score screen's close event before
 * starting. When a delete flow ends through that close event, the menu refreshes its stats and
 * then calls Play.
 */
using System;
using Cat;
using Cat.Localization;
using UnityEngine;
using Object = UnityEngine.Object;

public class CurrentSlotMenu : MessagePanel
{
    static CurrentSlotMenu _instance;
    public static CurrentSlotMenu I
    {
        get
        {
            return _instance;
        }
    }

    public ActionButton BtnPlay;
    public ActionButton BtnBack;
    public ActionButton BtnDelete;

    public ActionButton BtnResetTutorial;
    public ValuedIconUI UIUnlocks;

    public UIGameProgress CurrentProgress;
    public ValuedIconUI UIPlayTime;
    public ValuedIconUI UIWonStories;
    public ValuedIconUI UIMemories;
    public GameObject DemoCompletedGO;

    /// The special mode button
    public ActionButton BtnSpecialMode;

    /// Flag that determines whether any action is performed
    public bool someActionPerformed = false;

    public override void Awake()
    {
        _instance = this;
        base.Awake();

        BtnPlay.action = Play;
        BtnBack.action = Back;
        BtnDelete.action = () =>
        {
            if (someActionPerformed)
                return;
            someActionPerformed = true;
            // Subscribing first means closing the high-score screen ends the flow as a deletion.
            // The callback passed to OnClickDeleteGame ends it with hasDeleted false.
            Game.I.highScoreHandler.screen.onClose += OnEndDeleteFlow;
            Game.I.startGameController.OnClickDeleteGame(null, () => {OnEndDeleteFlow(false);});
        };
        BtnResetTutorial.action = () =>
        {
            if (someActionPerformed)
                return;
            someActionPerformed = true;
            Game.I.confirmationMessage.PoseQuestion(
                "question_reset_tutorial".Localize(),
                CommitResetTutorial, () => { someActionPerformed = false; }, false
            );
        };
    }

    /// <summary>
    /// Always clears tutorial data. If a run is saved, it also starts the same delete flow as
    /// BtnDelete, passing an extra false argument.
    /// </summary>
    private void CommitResetTutorial()
    {
        Game.I.PlayerProfileData.ClearTutorial();
        if (Game.I.SaveGameData.HasGameToLoad())
        {
            Game.I.highScoreHandler.screen.onClose += OnEndDeleteFlow;
            Game.I.startGameController.OnClickDeleteGame(null, () => {OnEndDeleteFlow(false);},false);
        }
        someActionPerformed = false;
    }

    /// <summary>
    /// This parameterless overload matches the onClose event, so the same method can be added and
    /// later removed as a handler.
    /// </summary>
    private void OnEndDeleteFlow()
    {
        OnEndDeleteFlow(true);
    }

    private void OnEndDeleteFlow(bool hasDeleted)
    {
        someActionPerformed = false;
        // Removing the handler keeps later closes of the high-score screen, from other menus, from
        // re-running this flow.
        Game.I.highScoreHandler.screen.onClose -= OnEndDeleteFlow;
        Refresh();
        if (hasDeleted)
        {
            // The flag was cleared above, so Play does not take its early return.
            Play();
        }
    }

    public override void OpenMenu(bool skipAnimation = false)
    {
        base.OpenMenu(skipAnimation);
        someActionPerformed = false;
        Refresh();
    }

    private void Refresh()
    {
        Game.I.unlocksHandler.AssignEncounteredPercentage(UIUnlocks);
        UIPlayTime.SetText(Game.I.PlayerProfileData.CurrentProfilePlayTime.ToPlayTimeText());
        UIWonStories.SetNumber(Game.I.PlayerProfileData.saveData.nWonStories);
        Game.I.unlocksHandler.AssignMemoriesPercentage(UIMemories);
        DemoCompletedGO.SetActive(false);

        if (Game.I.SaveGameData.HasGameToLoad())
        { 
            BtnDelete.SetActive(true);
            var progress = Game.I.highScoreHandler.LoadGameProgress();
            CurrentProgress.SetProgress(progress);
            // The demo-completed marker shows only in demo builds once the saved day reaches the
            // target. For example, with a target of 10, day 10 shows it and day 9 does not.
            DemoCompletedGO.SetActive(GConfig.I.demoEnabled && !(progress.day < GConfig.I.targetEndDemoDays));
        }
        else
        {
            CurrentProgress.SetEmptyProgress();
            BtnDelete.SetActive(false);
        }
    }

    void Back()
    {
        // Back is ignored while the unlocks menu is open or closing, while this menu is closed, or
        // while another action is running.
        if ( UnlocksMenu.I.IsOpen || UnlocksMenu.I.isDisappearing)
            return;
        if (!IsOpen)
            return;
        if (someActionPerformed)
            return;
        someActionPerformed = true;
        Game.I.cameraIntroController.MoveTo_SaveSlots();
    }

    void Play()
    {
        if (someActionPerformed)
            return;
        someActionPerformed = true;
        if (Game.I.PlayerProfileData.HasGameToLoad())
        {
            try
            {
                Game.I.startGameController.LoadGame_FromIntro();
            }
            catch (Exception e)
            {
                // After logging the stack trace and sending a report, the exception is rethrown so
                // callers still see the failure.
                Cat.Debug.LogError("Found exception while loading: " + e.StackTrace);
                Game.I.bugReportHandler.SendErrorReport("Loading game state.");
                throw;
            }
        }
        else
        {
            Game.I.cameraIntroController.MoveToNewGame(true, false);
        }
    }
}
