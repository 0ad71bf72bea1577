// Whose scores a leaderboard shows.
public enum HighscoreSource
{
    Personal,
    Friends,
    Global,
}
