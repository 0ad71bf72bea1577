// Stand-in for Unity's analytics session info (UnityEngine.Analytics): a user id made on this machine, and a session
// state event that never fires (no analytics session runs here).
namespace UnityEngine.Analytics
{
    public enum AnalyticsSessionState { kSessionStopped = 0, kSessionStarted = 1, kSessionPaused = 2, kSessionResumed = 3 }

    public static class AnalyticsSessionInfo
    {
        public delegate void SessionStateChanged(AnalyticsSessionState sessionState, long sessionId, long sessionElapsedTime, bool sessionChanged);

        public static event SessionStateChanged sessionStateChanged;

        public static string userId { get; } = System.Guid.NewGuid().ToString("N");
    }
}
