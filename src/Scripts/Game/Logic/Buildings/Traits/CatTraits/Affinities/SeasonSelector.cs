/*
 * Tells whether the year controller's current season, read at each call, is among targetSeasons;
 * an empty array never matches.
 */
using System;
using System.Linq;

// The seasons a seasonal trait asks for
[Serializable]
public class SeasonSelector
{
    public Season[] targetSeasons = new Season[0];

    public bool MatchesCondition()
    {
        return targetSeasons.Contains(Game.I.yearController.CurrentSeason);
    }

    public string SeasonString => string.Join("_", targetSeasons.Select(x => x.ToString().ToLower()));
}
