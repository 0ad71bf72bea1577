/*
 * Quits the game, optionally after a localized confirmation whose wording depends on whether the
 * button sits on the title screen or in a game.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using Cat.Localization;
using static StringExtensions;

public class QuitMenuButton : AbstractMenuButton
{
    public bool askConfirmation = true;
    
    public bool isTitleQuit;

    public override void Awake()
    {
        base.Awake();
        // Either the title-screen flag or the global quit-at-any-time setting keeps the button
        // usable while paused; both are set after base.Awake has run.
        if (isTitleQuit) isEnabledDuringPause = true;
        if (GConfig.I.quitAtAnyTime) isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        // Clicks are ignored once a quit is already under way.
        if (I.quitting) return;
        if (askConfirmation)
        {
            if (isTitleQuit) // question should be different
                I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_quit_title"), I.QuitGame, null, false, "", false, 0, false, "", "");
            else
                I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_quit_ingame"), I.QuitGame, null, false, "", false, 0, false, "", "");
        }
        else I.QuitGame();
    }
}
