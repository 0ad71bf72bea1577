using System;

// How many points each figure of a game's score is worth (GConfig.ScoreParams), one multiplier per ScoreType.
[Serializable]
public class HighscoreParams
{
    public float[] multipliers = new float[(int)ScoreType.COUNT];

    public float GetMultiplier(ScoreType scoreType)
    {
        int i = (int)scoreType;
        return multipliers != null && i < multipliers.Length ? multipliers[i] : 0f;
    }
}
