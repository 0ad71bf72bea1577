/*
 * Identifies one leaderboard view by source, difficulty tag, speed, elder and game version, and
 * builds the leaderboard tag from it. Under the current flags only difficulty and elder vary the
 * tag: speed is never appended, and the version suffix is fixed at 200 while per-version boards
 * are off.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public struct HighscoreFilter
{
    #region Data
    public HighscoreSource Source;
    public string DifficultyTag;
    public GameSpeedChoice Speed;
    public int ElderDefID;
    public int actualUniqueVersion;
    #endregion

    #region Parameters
    public static bool SEPARATE_LEADERBOARD_PER_ELDER { get { return true; } }
    public static bool SEPARATE_LEADERBOARD_PER_SPEED { get { return false; } }
    public static bool SEPARATE_LEADERBOARD_PER_VERSION = false;
    #endregion

    #region Calculated
    /// <summary>
    /// For example, 221 will be 200, 208 will be 200, 310 will be 300, etc.
    /// </summary>
    public int LeaderboardVersion
    {
        get
        {
            int v = actualUniqueVersion;
            // -1 maps to 10000, which the version dropdown labels EXP. Otherwise 270 gives 2.7,
            // rounded to 3, so 300.
            if(v == -1)
            {
                return 10000;
            }

            return Mathf.RoundToInt((float)v / 100f) * 100; // Rounds to nearest 100
        }
    }

    #endregion
    public HighscoreFilter(HighscoreSource highscoreSource, string difficultyFilterTag, GameSpeedChoice speed, int elderDefID, int actualUniqueVersion)
    {
        Source = highscoreSource;
        DifficultyTag = difficultyFilterTag;
        Speed = speed;
        ElderDefID = elderDefID;
        this.actualUniqueVersion = actualUniqueVersion;
    }

    public string GetLeaderboardTag()
    {
        return GetLeaderboardTag(this);
    }

    public static string GetLeaderboardTag(HighscoreFilter filter)
    {
        // Example with elder ID 3: tag X becomes X_3_200. Source is not part of the tag, so every
        // source reads the same board.
        string leaderboardTag = filter.DifficultyTag;
        if (SEPARATE_LEADERBOARD_PER_ELDER) leaderboardTag += $"_{filter.ElderDefID}";
        if (SEPARATE_LEADERBOARD_PER_SPEED) leaderboardTag += $"_{filter.Speed}";
        if (SEPARATE_LEADERBOARD_PER_VERSION) leaderboardTag += $"_{filter.LeaderboardVersion}";
        else leaderboardTag += $"_200";

        return leaderboardTag;
    }

    public override string ToString()
    {
        return $"{Source}|{GetLeaderboardTag()}";
    }
}
