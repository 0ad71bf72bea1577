/*
 * Runs score posting and fetching as coroutines over the platform's IScoreKeeper, recording
 * failures in lastWasError. Fetching starts a request and polls TryRetrieveScores once per frame
 * until it succeeds or the keeper reports an error. Posting fetches the player's personal best
 * first and posts only a strictly higher score.
 */
using UnityEngine;

public class OnlineScoreKeeper : MonoBehaviour
{
    private bool lastWasError = false;

    private static bool VERBOSE
    {
        get { return HighscoreHandler.VERBOSE; }
    }

    private IScoreKeeper scoreKeeper
    {
        get { return PlatformManager.Instance.ScoreKeeper; }
    }

    /// <summary>
    /// Reads and clears the error flag, so each failure is reported to only one caller.
    /// </summary>
    public bool GetLastWasError()
    {
        bool b = lastWasError;
        lastWasError = false;
        return b;
    }

    public System.Collections.IEnumerator PostScoreCO(HighScore highScore)
    {
        if (!PlatformManager.Initialized)
        {
            if (VERBOSE) Debug.LogWarning("[END] Platform not enabled. Cannot post score.");
            lastWasError = true;
            yield break;
        }

        if (VERBOSE) Debug.Log("[END] Gathering current best scores.");


        HighscoreResult result = new HighscoreResult();

        //Personal scores are enough, because the game is single-player
        HighscoreFilter filter = highScore.GetFilter(HighscoreSource.Personal);

        yield return GetScoresCO(result, filter, 1);
        // GetScoresCO clears lastWasError on success, so a true value here means the fetch failed.
        if (lastWasError || result.highscores == null)
        {
            if (VERBOSE) Debug.LogError("[END] Error while getting highscores");
            lastWasError = scoreKeeper.FoundError;
            yield break;
        }

        // Example: with a stored best of 1200, a new score of 1200 or 1100 is not posted, while
        // 1300 is.
        if (result.highscores.Count > 0 && result.highscores[0].score >= highScore.score)
        {
            if (VERBOSE) Debug.Log("[END] It already has a best score, won't post a new one.");
            yield break;
        }

        if (VERBOSE) Debug.Log("[END] Posting new score: " + highScore);

        scoreKeeper.DoPostScore(highScore);

        lastWasError = scoreKeeper.FoundError;

    }

    public System.Collections.IEnumerator GetScoresCO(HighscoreResult result, HighscoreFilter filter, int maxScoresToShow)
    {
        if (!PlatformManager.Initialized)
        {
            if (VERBOSE) Debug.LogWarning("[END] Platform not enabled. Cannot Get score.");
            lastWasError = true;
            yield break;
        }

        if (VERBOSE) Debug.Log("[END] Gathering current leaderboard...");
        scoreKeeper.DoGetScores(filter, maxScoresToShow);
        // A false return means the data is not ready yet; waiting a frame lets the platform
        // callbacks arrive.
        while (!scoreKeeper.TryRetrieveScores(result))
        {
            if (scoreKeeper.FoundError)
            {
                lastWasError = true;
                yield break;
            }
            yield return null;
        }
        if (VERBOSE) Debug.Log("Leaderboard found!");
        lastWasError = false;
    }
}
