/*
 * Adds the frame time to three play-time counters while the game is started, and exposes them as
 * TimeSpans and whole minutes. Clear restarts the story counters at zero but seeds the profile
 * counter from the saved profile total, so profile time keeps growing across stories.
 */
using Cat;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PlayTimeHandler : MonoBehaviour, IClearable
{
    public static bool VERBOSE = false;

    public float CurrentStoryTotalPlayTime { get; set; }
    public float TotalUnpausedPlayTime { get; set; }
    public float ProfilePlayTime { get; set; }

    void Update()
    {
        if (Game.I.GameIsStarted())
        {
            CurrentStoryTotalPlayTime += Time.deltaTime;
            ProfilePlayTime += Time.deltaTime;
            // Only the unpaused counter skips frames where PausedFinal is set; the other two also
            // count paused time.
            if (!Game.I.PausedFinal)
            {
                TotalUnpausedPlayTime += Time.deltaTime;
            }
        }
    }

    public TimeSpan CurrentStoryTotalPlayTimeSpan => TimeSpan.FromSeconds(CurrentStoryTotalPlayTime);
    public TimeSpan ProfilePlayTimeSpan => TimeSpan.FromSeconds(ProfilePlayTime);
    /// <summary>
    /// The cast truncates, so 119 seconds gives 1 minute.
    /// </summary>
    public int CurrentStoryTotalPlayMinutes => (int)CurrentStoryTotalPlayTimeSpan.TotalMinutes;
    public int ProfileTotalPlayMinutes => (int)ProfilePlayTimeSpan.TotalMinutes;

    public void Clear()
    {
        CurrentStoryTotalPlayTime = 0;
        TotalUnpausedPlayTime = 0;
        ProfilePlayTime = Game.I.PlayerProfileData.CurrentProfilePlayTime;
        if (VERBOSE)
        {
            Debug.LogError("CLEARED to Profile play time: " + ProfilePlayTime);
        }
    }
}
