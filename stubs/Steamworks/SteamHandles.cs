// Stand-in for Steamworks.NET: the handle structs (user id, API call, leaderboard handles). Zero is the invalid handle.
namespace Steamworks
{
    /// <summary>
    /// Unlike Steamworks.NET's handles, these define no == or != operators.
    /// </summary>
    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public override string ToString() => m_SteamID.ToString();
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public override string ToString() => m_SteamAPICall.ToString();
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public override string ToString() => m_SteamLeaderboard.ToString();
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public override string ToString() => m_SteamLeaderboardEntries.ToString();
    }
}
