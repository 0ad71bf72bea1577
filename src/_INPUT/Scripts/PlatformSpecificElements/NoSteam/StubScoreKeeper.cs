/*
 * IScoreKeeper used without Steam: every call only logs. FoundError always reads true and ignores
 * writes, and TryRetrieveScores succeeds at once without filling the result.
 */
using UnityEngine;

public class StubScoreKeeper : IScoreKeeper
{
    public bool FoundError
    {
        get { return true; }

        set { Debug.Log(string.Format("STUB: Set Found Error to {0}", value)); }
    }

    public void DoPostScore(HighScore highscore)
    {
        Debug.Log("STUB: Post score");
    }

    public void DoGetScores(HighscoreFilter filter, int maxScoresToShow)
    {
        Debug.Log("STUB: Get scores");
    }

    public bool TryRetrieveScores(HighscoreResult result)
    {
        Debug.Log("STUB: Retrieve scores");
        return true;
    }
}
