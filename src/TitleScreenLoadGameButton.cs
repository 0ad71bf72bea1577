/*
 * One-shot, pause-enabled button that loads the saved game from the intro.
 */
using System;
using UnityEngine;

public class TitleScreenLoadGameButton : AbstractMenuButton
{
    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
        isOneShot = true;
    }
    
    public override void PerformLogic(bool isOn)
    {
        // Any exception is logged with its stack trace and reported, then rethrown with throw; so
        // the original trace is kept and the caller still sees the failure.
        try
        {
            Game.I.startGameController.LoadGame_FromIntro();
        }
        catch (Exception e)
        {
            Debug.LogError("Found exception while loading: " + e.StackTrace);
            Game.I.bugReportHandler.SendErrorReport("Loading game state.", true);
            throw;
        }
    }
}
