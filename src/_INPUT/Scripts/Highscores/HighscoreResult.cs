using System.Collections.Generic;

// The scores an IScoreKeeper fetched; null until they arrive.
public class HighscoreResult
{
    public List<HighScore> highscores;
}
