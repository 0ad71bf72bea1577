/*
 * Briefly slides in the current music track name whenever the music controller reports a change
 * during play. It hides again after musicTrackMessagePeriod seconds. The object is disabled when
 * the config flag is off, and later changes are ignored.
 */
using UnityEngine;
using System.Collections;

public class CurrentTrackGUI : HidingMenuHandler
{
    MusicController musicController;
    public TextUI textUI;
    Coroutine showCoroutine;

    public override void Initialise()
    {
        InitIdlePosition(GetAnchoredPos());
        musicController = Game.I.musicController;
        musicController.musicChangeHandler += ChangeTrackName;

        SetPositionDeltas(Vector3.right * -300f, Vector3.zero, Vector3.right * 1f);
        SetShownDelta(0f);

        base.Initialise();
        DisableManualControlForever();

        if (!Config.SHOW_CURRENT_TRACK_GUI)
            gameObject.SetActive(false);
    }

    private void ChangeTrackName(object sender, string trackName)
    {
        if (!Game.I.IsPlayTime() || !Config.SHOW_CURRENT_TRACK_GUI)
            return;
        textUI.Text = trackName;
        gameObject.SetActive(true);
        // Restarting the coroutine resets the timer, so a second change shows for the full period
        // instead of being hidden by the earlier timer.
        if (showCoroutine != null)
            StopCoroutine(showCoroutine);
        showCoroutine = StartCoroutine(ShowRoutine());
    }

    IEnumerator ShowRoutine()
    {
        SetPhaseShown(false, false);
        yield return new WaitForSeconds(GConfig.I.musicTrackMessagePeriod);
        SetPhaseHidden(false, true, false, false);
    }
}
