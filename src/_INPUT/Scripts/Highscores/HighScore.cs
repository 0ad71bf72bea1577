using System;

/// <summary>
/// The score of one game and the figures it was made of: what the game shows at its end and in the save slots,
/// and what the leaderboards keep (SteamScoreKeeper packs the figures into the entry details).
/// </summary>
[Serializable]
public class HighScore
{
    public string playerName;
    public int score;
    public long timestamp;

    public int elderKey;
    public string difficultyTag;
    public GameSpeedChoice speed;
    public int uniqueVersion;
    public int masteryLevel;

    public int day;
    public int turn;
    public int win;
    public bool doomsdayCalled;

    public int totResearchUnlocked;
    public int totEventsPrevented;
    public int totResourcesCollected;
    public int totPipsCurrent;
    public int totBuildingsCurrent;

    public static string DifficultyToLeaderboardTag(DifficultyChoice difficulty)
    {
        return difficulty.ToString();
    }

    public HighscoreFilter GetFilter(HighscoreSource source)
    {
        return new HighscoreFilter(source, difficultyTag, speed, elderKey, uniqueVersion);
    }

    public string GetLeaderboardTag()
    {
        return GetFilter(HighscoreSource.Personal).GetLeaderboardTag();
    }

    public int GetValue(ScoreType scoreType)
    {
        switch (scoreType)
        {
            case ScoreType.Turn: return turn;
            case ScoreType.ResearchUnlock: return totResearchUnlocked;
            case ScoreType.PreventedEvent: return totEventsPrevented;
            case ScoreType.ResourcesProduced: return totResourcesCollected;
            case ScoreType.CurrentPips: return totPipsCurrent;
            case ScoreType.CurrentBuildings: return totBuildingsCurrent;
            case ScoreType.Win: return win;
            case ScoreType.ApocalypseCalled: return doomsdayCalled ? 1 : 0;
            default: return 0; // VanquishedDomains: no domain is vanquished in this game
        }
    }

    public override string ToString()
    {
        return $"{playerName} {score} ({GetLeaderboardTag()}, day {day})";
    }
}
