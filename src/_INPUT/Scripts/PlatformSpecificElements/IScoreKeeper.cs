// Posts the player's scores to a leaderboard and fetches them back (SteamScoreKeeper, or StubScoreKeeper without a platform).
public interface IScoreKeeper
{
    bool FoundError { get; set; }

    void DoPostScore(HighScore highscore);

    void DoGetScores(HighscoreFilter filter, int maxScoresToShow);

    bool TryRetrieveScores(HighscoreResult result);
}
