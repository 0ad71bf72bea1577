/*
 * Pause panel that refuses to open while already open or appearing, while credits show, or during
 * the intro. On opening it fills score, version and difficulty, pushes a pause and pauses the
 * tutorial. Closing pulls that pause only when CanClose allows it, and does nothing at all while
 * the eventopedia, manual or options panel is open. Short hints cycle through localized keys.
 */
using Cat.Localization;


using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MessagePanel
{
    public AbstractMenuButton[] buttonsOnlyDuringPlayTime;
    public OpenMenuButton ProphecyButton;

    public ActionButton RrerollButton;

    public TextUI ShortHintUI;
    public ActionButton ShortHintButton;
    private int currentShortHintIndex = 0;
    public static bool ALLOW_REROLL => true;

    public ValuedIconUI currentScoreUI;
    public UIDifficulty difficultyUI;
    public TextUI UniqueVersionText;
    public GameObject FullGameUnlockGO;
    public GameObject LeaveReviewButtonGO;

    public override void OpenMenu(bool skipAnimation = false)
    {
        if (_open || _isAppearing)
        {
            return;
        }
        
        if (EndCreditsScreen.I.IsShowingCredits)
        {
            return;
        }

        if (Game.I.IsPhase(Game.GamePhase.INTRO))
        {
            return;
        }

        // Play-time buttons are enabled during play outside the first placement, or at any time
        // when quitAtAnyTime is set.
        if ((Game.I.IsPlayTime() && !Game.I.isPerformingFirstPlacement) || GConfig.I.quitAtAnyTime)
        {
            for (int i = 0; i < buttonsOnlyDuringPlayTime.Length; i++)
            {
                buttonsOnlyDuringPlayTime[i].Enable();
            }
        }
        else
        {
            for (int i = 0; i < buttonsOnlyDuringPlayTime.Length; i++)
            {
                buttonsOnlyDuringPlayTime[i].Disable();
            }
        }

        base.OpenMenu(skipAnimation);

        var currentScore = Game.I.highScoreHandler.RetrieveCurrentGameScore();
        currentScoreUI.SetNumber(currentScore.score);

        UniqueVersionText.Text = "v" + VersionChecker.GameUniqueVersion.ToString();

        difficultyUI.SetDifficulty(Game.I.difficultyHandler.GetCurrentDifficultyChoice(), Game.I.playerGameDetails.saveData.masteryLevel);

        // Matched by Pause.Pull in CloseMessage.
        Pause.Push();
        Game.I.tutorialController.PauseTutorial();
        
        ProphecyButton.SetInteractable(Game.I.eventController.CanSeeProphecy, false);

        RrerollButton.SetActive(ALLOW_REROLL);
        // Assigned rather than added, so reopening does not stack handlers.
        RrerollButton.action = RerollMap;

        FullGameUnlockGO.SetActiveFast(GConfig.I.demoEnabled);
        LeaveReviewButtonGO.SetActiveFast(false);

        NextShortHint();
        ShortHintButton.action = NextShortHint;
    }

    private void RerollMap()
    {
        Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("msg_reroll_confirmation"), () =>
        {
            Game.I.startGameController.RetryGame();
        }, () =>
        {
        }, title: LocalizationEngine.GetText("action_reroll"));
    }

    public void NextShortHint()
    {
        currentShortHintIndex = GetNextHintFrom(currentShortHintIndex, false, false);
        ShortHintUI.SetFont(OConfig.Instance.font);
        // The index is zero-padded to two digits, so hint 7 reads the key shorthint_07.
        ShortHintUI.textUI.text = LocalizationEngine.GetText("shorthint_" + currentShortHintIndex.ToString().PadLeft(2, '0'));
    }

    /// <summary>
    /// Returns an index in 0 to 59 that differs from fromHint: random when asked, otherwise the
    /// next index, wrapping from 59 to 0. Index 53 always moves to 54, and 49 moves to 50 when
    /// loading the main menu or using a controller. Example: sequential from 52 gives 53, then 54.
    /// </summary>
    public static int GetNextHintFrom(int fromHint, bool mainMenuLoading = false, bool random = true)
    {
        var target = fromHint;

        var amountOfHints = 60;
        do
        {
            if (random)
            {
                target = CRandom.I.IntCosmetic(amountOfHints);
            }

            if (!random)
            {
                target++;
                if (target >= amountOfHints)
                {
                    target = 0;
                }
            }


            if ((target == 49))
            {
                if (mainMenuLoading || StaticInput.CurrentInputSystem == InputSystem.Controller)
                {
                    target += 1;
                }
            }
            if (target == 53)
            {
                target += 1;
            }
        }
        while (target == fromHint);

        return target;
    }

    /// <summary>
    /// base.CloseMessage runs even when CanClose is false; only the tutorial resume and the pause
    /// pull depend on it.
    /// </summary>
    public override void CloseMessage(bool forceClear = false)
    {
        if (Game.I.eventopedia.IsOpen)
        {
            return;
        }

        if (Game.I.instructionsHandler.manualFramePanel.IsOpen)
        {
            return;
        }

        if (Game.I.optionsMessage.IsOpen)
        {
            return;
        }

        if (CanClose())
        {
            Game.I.tutorialController.ResumeTutorial();
            Pause.Pull();
        }
        base.CloseMessage(forceClear);
    }
}
