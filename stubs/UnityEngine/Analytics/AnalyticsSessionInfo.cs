// Stand-in for the Unity engine (UnityEngine.Analytics): the analytics session, as a disabled service has it: no
// session starts, so sessionStateChanged is never raised.
namespace UnityEngine.Analytics
{
    public enum AnalyticsSessionState { kSessionStopped = 0, kSessionStarted = 1, kSessionPaused = 2, kSessionResumed = 3 }

    public static class AnalyticsSessionInfo
    {
        public delegate void SessionStateChanged(AnalyticsSessionState sessionState, long sessionId, long sessionElapsedTime, bool sessionChanged);

        public static event SessionStateChanged sessionStateChanged;

        public static AnalyticsSessionState sessionState { get { return AnalyticsSessionState.kSessionStopped; } }
        public static long sessionId { get { return 0; } }
        public static string userId { get { return ""; } }
    }
}
