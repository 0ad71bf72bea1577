/*
 * Steam leaderboard backend for IScoreKeeper, built on asynchronous Steam call results.
 * DoPostScore and DoGetScores only record what is pending and ask Steam to find or create the
 * leaderboard named by the tag; OnLeaderboardFindResult stores the board handle, and
 * CheckPendingActions then issues the upload and/or download. The download callback stores the
 * entries handle and count, and callers poll TryRetrieveScores until it turns them into HighScore
 * objects. FoundError is reset at the start of each request and set by exceptions, a missing
 * leaderboard or a failed download, so pollers can stop waiting.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class SteamScoreKeeper : IScoreKeeper
{
    #region Fields

    /// <summary>
    /// 'Per user' Steam Leaderboard struct.
    /// </summary>
    private SteamLeaderboard_t m_SteamLeaderboard;
    /// <summary>
    /// 'Per user' Steam Leaderboard Entries struct.
    /// </summary>
    private SteamLeaderboardEntries_t m_SteamLeaderboardEntries;
    /// <summary>
    /// 'Per user' Steam leaderboard entry count.
    /// </summary>
    private int m_cEntryCount;
    /// <summary>
    /// Callback call result for when the leaderboard has been found.
    /// </summary>
    private CallResult<LeaderboardFindResult_t> OnLeaderboardFindResultCallResult;
    /// <summary>
    /// Callback call result for when a 'per user' leaderboard has finished downloading.
    /// </summary>
    private CallResult<LeaderboardScoresDownloaded_t> OnLeaderboardScoresDownloadedCallResult;
    /// <summary>
    /// Callback call result for when a score has been uploaded to steam.
    /// </summary>
    private CallResult<LeaderboardScoreUploaded_t> OnLeaderboardScoreUploadedCallResult;

    /// <summary>
    /// Set by DoPostScore and consumed by CheckPendingActions once the board is found;
    /// highscoreToPost holds the score until then.
    /// </summary>
    private bool isPendingUpload;

    private HighScore highscoreToPost;

    /// <summary>
    /// True from DoGetScores until the download is issued. While it is set, TryRetrieveScores
    /// reports not ready, so an earlier finished download is not read before DownloadScores clears
    /// hasFinishedDownload.
    /// </summary>
    private bool isPendingDownload;

    private HighscoreFilter filter;

    private int maxScoresToShow;

    /// <summary>
    /// Set only by the download callback and cleared when a new download is issued; it stays true
    /// after retrieval, so repeated polls return the same entries.
    /// </summary>
    private bool hasFinishedDownload;

    #endregion

    private static bool VERBOSE { get { return HighscoreHandler.VERBOSE; } }

    public SteamScoreKeeper()
    {
        SetupCallbacks();
    }

    public bool FoundError { get; set; }

    public void DoPostScore(HighScore highscore)
    {
        string highscoreLeaderboardTag = highscore.GetLeaderboardTag();

        // Pending state is recorded before the Steam call because the find callback runs later and
        // reads these fields.
        isPendingUpload = true;
        highscoreToPost = highscore;

        FoundError = false;
        try
        {
            if (VERBOSE) Debug.Log("[END] Posting score with leaderboard tag " + highscoreLeaderboardTag);
            // Leaderboards sort highest first and are created on demand, so a new tag such as
            // X_3_200 gets an empty board rather than an error.
            SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(highscoreLeaderboardTag, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);

            OnLeaderboardFindResultCallResult.Set(handle);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Exception with steam: " + e.Message);
            FoundError = true;
        }
    }

    /// <summary>
    /// Same find step as DoPostScore, but here the download waits on the saved filter. Both
    /// requests share one find call result, so a single successful find serves whatever is pending.
    /// </summary>
    public void DoGetScores(HighscoreFilter filter, int maxScoresToShow)
    {
        isPendingDownload = true;
        this.filter = filter;
        this.maxScoresToShow = maxScoresToShow;

        if (VERBOSE) Debug.Log("STEAM: Retrieving leaderboard");
        FoundError = false;
        try
        {
            SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard
                (filter.GetLeaderboardTag(), ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);


            OnLeaderboardFindResultCallResult.Set(handle);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Exception with steam: " + e.Message);
            FoundError = true;
        }
    }

    #region Leaderboard Handling

    #endregion

    /// <summary>
    /// Detail buffer size per downloaded entry: room for the eight values ScoreToDetails uploads,
    /// plus one spare.
    /// </summary>
    private const int N_DETAILS = 9;

    public bool TryRetrieveScores(HighscoreResult result)
    {
        // The list is replaced on every call, so a not-ready result leaves the caller an empty
        // list rather than stale scores.
        result.highscores = new List<HighScore>();

        if (VERBOSE) Debug.Log("Pending download...");
        if (isPendingDownload) return false;
        if (VERBOSE) Debug.Log("Awaiting download...");
        if (!hasFinishedDownload) return false;

        if (VERBOSE) Debug.Log("Download completed!");

        for (int i = 0; i < m_cEntryCount; i++)
        {
            LeaderboardEntry_t leaderboardEntry;
            int[] scoreDetails = new int[N_DETAILS];
            // Entries Steam fails to return are skipped, so the list can be shorter than
            // m_cEntryCount.
            if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, i, out leaderboardEntry, scoreDetails, N_DETAILS))
            {
                CSteamID user = leaderboardEntry.m_steamIDUser;
                int score = leaderboardEntry.m_nScore;

                // The name comes from Steam's persona name for the entry's user; the other fields
                // are unpacked from the detail ints.
                HighScore hs = new HighScore
                {
                    playerName = SteamFriends.GetFriendPersonaName(user),
                    score = score
                };
                DetailsToScore(scoreDetails, hs);
                result.highscores.Add(hs);
            }
        }

        return true;
    }

    #region Steam Callback Registration and Verification

    /// <summary>
    /// Registers all callbacks with their respective callback functions for the Steam API.
    /// </summary>
    private void SetupCallbacks()
    {
        OnLeaderboardFindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
        OnLeaderboardScoresDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
        OnLeaderboardScoreUploadedCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
    }

    /// <summary>
    /// Callback function for when the leaderboard has been found.
    /// </summary>
    /// <param name="result">Leaderboard found result struct.</param>
    /// <param name="bIOFailure"></param>
    private void OnLeaderboardFindResult(LeaderboardFindResult_t result, bool bIOFailure)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("[{0} - LeaderboardFindResult] - {1} Found {2} bUIFailure {3}", LeaderboardFindResult_t.k_iCallback, result.m_hSteamLeaderboard, result.m_bLeaderboardFound, bIOFailure));
        // m_bLeaderboardFound is non-zero on success. Any other outcome, or an I/O failure, clears
        // every pending action and the stored score, so nothing runs against a missing board.
        if (result.m_bLeaderboardFound != 0 && !bIOFailure)
        {
            m_SteamLeaderboard = result.m_hSteamLeaderboard;
        }
        else
        {
            Debug.LogError("LEADERBOARD NOT FOUND");
            FoundError = true;
            isPendingUpload = false;
            isPendingDownload = false;
            hasFinishedDownload = false;
            highscoreToPost = null;
            return;
        }
        CheckPendingActions();

    }

    /// <summary>
    /// Callback function for when a leaderboard has finished downloading.
    /// </summary>
    /// <param name="result">Leaderboard entries struct.</param>
    /// <param name="bIOFailure"></param>
    private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t result, bool bIOFailure)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("[{0} - LeaderboardScoresDownloaded] - {1} -- {2} -- {3}", LeaderboardScoresDownloaded_t.k_iCallback, result.m_hSteamLeaderboard, result.m_hSteamLeaderboardEntries, result.m_cEntryCount));

        if (bIOFailure)
        {
            Debug.LogError("LEADERBOARD DOWNLOAD FAILED");
            FoundError = true;
            return;
        }

        m_SteamLeaderboardEntries = result.m_hSteamLeaderboardEntries;
        m_cEntryCount = result.m_cEntryCount;

        hasFinishedDownload = true;
    }

    /// <summary>
    /// Callback function for when a score has been uploaded to the Steam leaderboard.
    /// </summary>
    /// <param name="result">Leaderboard uploaded struct.</param>
    /// <param name="bIOFailure"></param>
    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t result, bool bIOFailure)
    {
        // Only logs the outcome; upload success or failure changes no state and does not touch
        // FoundError.
        if (VERBOSE) Debug.LogWarning(string.Format("[{0} - LeaderboardScoreUploaded] - {1} -- {2} -- {3} -- {4} -- {5} -- {6}", LeaderboardScoreUploaded_t.k_iCallback,
                                                result.m_bSuccess, result.m_hSteamLeaderboard, result.m_nScore, result.m_bScoreChanged, result.m_nGlobalRankNew, result.m_nGlobalRankPrevious));
    }

    #endregion



    private void CheckPendingActions()
    {
        // Upload is issued before download when both are pending; each flag is cleared once its
        // request is sent.
        if (isPendingUpload)
        {
            UploadScore(highscoreToPost);
            isPendingUpload = false;
            highscoreToPost = null;
        }

        if (isPendingDownload)
        {
            DownloadScores(filter);
            isPendingDownload = false;
        }
    }

    /// <summary>
    /// Detail order must match DetailsToScore: elder key, day, turn, pips, buildings, resources,
    /// mastery, then doomsdayCalled as 1 or 0.
    /// </summary>
    private int[] ScoreToDetails(HighScore hs) { return new[] { hs.elderKey, hs.day, hs.turn, hs.totPipsCurrent, hs.totBuildingsCurrent, hs.totResourcesCollected, hs.masteryLevel, hs.doomsdayCalled ? 1 : 0 }; }

    private void DetailsToScore(int[] scoreDetails, HighScore hs)
    {
        int i = 0;
        hs.elderKey = scoreDetails[i++];
        hs.day = scoreDetails[i++];
        hs.turn = scoreDetails[i++];
        hs.totPipsCurrent = scoreDetails[i++];
        hs.totBuildingsCurrent = scoreDetails[i++];
        hs.totResourcesCollected = scoreDetails[i++];
        hs.masteryLevel = scoreDetails[i++];
        // The doomsday flag is read only when the array has an eighth slot. The nine-slot buffer
        // from TryRetrieveScores always has one, and any value other than 1 reads as false.
        if (i < scoreDetails.Length)
            hs.doomsdayCalled = scoreDetails[i++] == 1;
    }

    private void UploadScore(HighScore highScore)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("Uploading new score {0}", highScore));
        int score = highScore.score;
        int[] scoreDetails = ScoreToDetails(highScore);

        // ForceUpdate makes Steam replace the stored score even when it is lower, which is why
        // OnlineScoreKeeper compares against the personal best before posting.
        SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(
            m_SteamLeaderboard,
            ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate,
            score,
            scoreDetails,
            scoreDetails.Length);

        OnLeaderboardScoreUploadedCallResult.Set(handle);
    }

    private void DownloadScores(HighscoreFilter filter)
    {
        if (VERBOSE) Debug.LogWarning(string.Format("Downloading scores for {0}", filter.Source));

        // Cleared before the request so TryRetrieveScores waits for this download rather than an
        // earlier one.
        hasFinishedDownload = false;
        switch (filter.Source)
        {
            case HighscoreSource.Friends:
                SteamAPICall_t handleFriends = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 1, maxScoresToShow);
                OnLeaderboardScoresDownloadedCallResult.Set(handleFriends);
                break;
            case HighscoreSource.Global:
                // Global fetches ranks 1 to maxScoresToShow, so 10 returns at most the top ten
                // entries.
                SteamAPICall_t handleGlobal = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, maxScoresToShow);
                OnLeaderboardScoresDownloadedCallResult.Set(handleGlobal);
                break;
            case HighscoreSource.Personal:
                // Personal asks only for the current user's own entry. An ID of 0, as with an
                // uninitialised platform, is logged as an error but the request is still sent.
                CSteamID playerSteamId = MySteamUtils.PlayerSteamId;
                if (playerSteamId.m_SteamID == 0) Debug.LogError("MY STEAM ID IS " + playerSteamId);
                CSteamID[] users = new[] { playerSteamId };
                SteamAPICall_t handlePersonal = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_SteamLeaderboard, users, users.Length);
                OnLeaderboardScoresDownloadedCallResult.Set(handlePersonal);
                break;
        }
    }
}
