// Stand-in for Steamworks.NET: the SteamUserStats, SteamFriends, SteamUser, SteamApps and SteamUtils calls the game makes,
// answered as by a running Steam client with its one user (SteamAPI). The leaderboards and achievements are kept in
// memory for the run; each achievement set, store or reset is logged, as the notification Steam would show, and each
// rich presence set (what the user's friends see). A leaderboard keeps each user's last score uploaded and lists them by score, highest first.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        sealed class Entry { public CSteamID user; public int score; public int[] details; }

        static readonly List<string> boardNames = new List<string>();
        static readonly List<List<Entry>> boards = new List<List<Entry>>();
        static readonly List<List<Entry>> downloads = new List<List<Entry>>();
        static readonly HashSet<string> achievements = new HashSet<string>();

        static List<Entry> Sorted(SteamLeaderboard_t board) => boards[(int)board.m_SteamLeaderboard - 1].OrderByDescending(e => e.score).ToList();

        // The user's rank on the board (from 1), 0 with no entry.
        static int UserRank(SteamLeaderboard_t board) => Sorted(board).FindIndex(e => e.user.m_SteamID == SteamAPI.User.m_SteamID) + 1;

        static SteamAPICall_t Downloaded(SteamLeaderboard_t board, IEnumerable<Entry> entries)
        {
            downloads.Add(entries.ToList());
            return SteamAPI.Call(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = board,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = (ulong)downloads.Count }, m_cEntryCount = downloads[^1].Count });
        }

        /// <summary>
        /// Sort method and display type are ignored; every board lists the highest score first.
        /// </summary>
        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            if (!boardNames.Contains(pchLeaderboardName))
            {
                boardNames.Add(pchLeaderboardName);
                boards.Add(new List<Entry>());
            }
            var board = new SteamLeaderboard_t { m_SteamLeaderboard = (ulong)boardNames.IndexOf(pchLeaderboardName) + 1 };
            return SteamAPI.Call(new LeaderboardFindResult_t { m_hSteamLeaderboard = board, m_bLeaderboardFound = 1 });
        }

        // ForceUpdate: the score replaces the user's entry, even a higher one.
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            // The upload method is ignored, so KeepBest also replaces a higher score;
            // m_bScoreChanged is 1 even when the score is the same.
            List<Entry> board = boards[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
            int previous = UserRank(hSteamLeaderboard);
            board.RemoveAll(e => e.user.m_SteamID == SteamAPI.User.m_SteamID);
            board.Add(new Entry { user = SteamAPI.User, score = nScore, details = pScoreDetails.Take(cScoreDetailsCount).ToArray() });
            return SteamAPI.Call(new LeaderboardScoreUploaded_t { m_bSuccess = 1, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore, m_bScoreChanged = 1,
                m_nGlobalRankNew = UserRank(hSteamLeaderboard), m_nGlobalRankPrevious = previous });
        }

        // The entries ranked nRangeStart to nRangeEnd (from 1). The user has no friends but themself, who has every entry here.
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            // The request type is ignored: Global and Friends give the same rows, and
            // GlobalAroundUser's range would be read as ranks, not offsets from the user.
            return Downloaded(hSteamLeaderboard, Sorted(hSteamLeaderboard).Skip(nRangeStart - 1).Take(nRangeEnd - nRangeStart + 1));
        }

        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            var users = prgUsers.Take(cUsers).Select(u => u.m_SteamID).ToList();
            return Downloaded(hSteamLeaderboard, Sorted(hSteamLeaderboard).Where(e => users.Contains(e.user.m_SteamID)));
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default;
            List<Entry> entries = downloads[(int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1];
            if (index < 0 || index >= entries.Count) return false;
            Entry entry = entries[index];
            pLeaderboardEntry = new LeaderboardEntry_t { m_steamIDUser = entry.user, m_nScore = entry.score };
            System.Array.Copy(entry.details, pDetails, System.Math.Min(entry.details.Length, cDetailsMax));
            return true;
        }

        /// <summary>
        /// Returns true but posts no UserStatsReceived_t callback, unlike Steam.
        /// </summary>
        public static bool RequestCurrentStats() => true;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            // Any name counts as known, so this returns true where Steam returns false for a name
            // the app doesn't define.
            pbAchieved = achievements.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            achievements.Add(pchName);
            Debug.Log("[Steam] Achievement set: " + pchName);
            return true;
        }

        public static bool StoreStats()
        {
            Debug.Log("[Steam] Stats and achievements stored (" + achievements.Count + " achievements set)");
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo) achievements.Clear();
            Debug.Log("[Steam] Stats reset" + (bAchievementsToo ? ", achievements too" : ""));
            return true;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => SteamAPI.PersonaName;

        public static string GetFriendPersonaName(CSteamID steamIDFriend) => steamIDFriend.m_SteamID == SteamAPI.User.m_SteamID ? SteamAPI.PersonaName : "[unknown]";

        // The user's avatar: image 1 (SteamUtils), blank.
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) => steamIDFriend.m_SteamID == SteamAPI.User.m_SteamID ? 1 : 0;

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            Debug.Log("[Steam] Rich presence " + pchKey + ": " + pchValue);
            return true;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => SteamAPI.User;
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() => "english";
    }

    public static class SteamUtils
    {
        // Image 1, the user's avatar: 64x64 pixels, blank.
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = pnHeight = iImage == 1 ? 64u : 0u;
            return iImage == 1;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            if (iImage != 1 || nDestBufferSize < 64 * 64 * 4) return false;
            // Steam fills in the avatar's pixels; this stub writes zeros.
            System.Array.Clear(pubDest, 0, 64 * 64 * 4);
            return true;
        }

        /// <summary>
        /// Always false, whatever the hardware.
        /// </summary>
        public static bool IsSteamRunningOnSteamDeck() => false;
    }
}
