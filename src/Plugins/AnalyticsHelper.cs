using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Analytics;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.UserReporting;
using Unity.Services.UserReporting.Client;

/// <summary>
/// Helper class that allows easy sending of analytics events in the game.
/// All analytics events are called by the game controller.
/// </summary>
public class AnalyticsHelper : MonoSingleton<AnalyticsHelper>
{
    public const bool ENABLE_OPT_IN = true; // Remember to also sync this to PreInit

    private bool collectionIsEnabled = false;

    /// <summary>
    /// Sets up the Unity analytics engine for the first time, before an event is sent.
    /// Should be done at game launch, but done later to avoid a (common) Android error.
    /// </summary>
    public bool SetupAnalytics()
    {
        StartCoroutine(SetupAnalyticsCO());
        return true;
    }

    private IEnumerator SetupAnalyticsCO()
    {
        Task task = UnityServices.InitializeAsync();
        while (!task.IsCompleted)
        {
            yield return null;
        }

        if (task.IsCompletedSuccessfully)
        {
            // Set up User Reporting service.
            UserReportingService.Instance.Configure(new UserReportingClientConfiguration(1, 1, 5, 1, MetricsGatheringMode.Disabled)); // Metrics gathering causes Unity assert errors on reboot

            AnalyticsSessionInfo.sessionStateChanged += OnSessionStateChanged;
        }

    }

    void OnSessionStateChanged(AnalyticsSessionState sessionState, long sessionId, long sessionElapsedTime, bool sessionChanged)
    {
        Cat.Debug.Log($"Call    {AnalyticsSessionInfo.userId} {sessionState} {sessionId} {sessionElapsedTime} {sessionChanged}");
    }

    /// <summary>
    /// Static function to log a state-changing event to the game, including some
    /// default data about the current game state.
    /// </summary>
    public static void Send(string customEventName, Dictionary<string, object> dictionary, bool addGameplayData=true)
    {
        if (!GConfig.I.sendAnalytics)
        {
            return;
        }

        if (addGameplayData)
        {
            dictionary.Add("turn", Game.CurrentTurn);
            dictionary.Add("difficulty", (int)Game.I.difficultyHandler.GetCurrentDifficultyChoice());
            dictionary.Add("mastery", Game.I.difficultyHandler.CurrentMasteryLevel());
            dictionary.Add("uniqueVersion", VersionChecker.GameUniqueVersion);
        }
        
        Unity.Services.Analytics.AnalyticsService.Instance.CustomData(customEventName, dictionary);
    }

    /// <summary>
    /// Handles opting out of user data.
    /// </summary>
    public void OnQuit()
    {
        if (this.collectionIsEnabled)
        {
            AnalyticsService.Instance.StopDataCollection();
            this.collectionIsEnabled = false;
        }
    }

    /// <summary>
    /// Handles analytics opt-in consents.
    /// </summary>
    public void AnalyticsOptIn()
    {
        OConfig.Instance.analyticsOptedIn = true;

        if (!this.collectionIsEnabled)
        {
            AnalyticsService.Instance.StartDataCollection();
            this.collectionIsEnabled = true;
        }
    }

    /// <summary>
    /// Handles analytics opt-out during game session
    /// </summary>
    public void AnalyticsOptOut()
    {
        if (collectionIsEnabled)
        {
            AnalyticsService.Instance.StopDataCollection();
            this.collectionIsEnabled = false;
        }
        OConfig.Instance.analyticsOptedIn = false;
    }
}
