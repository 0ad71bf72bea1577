/*
 * Models a calendar as an ordered array of season periods and maps an absolute day index onto a
 * period, a year, a season and a day offset. Each lookup walks Periods in array order, skips
 * disabled entries and sums each period's ActualTurns, so the answer depends on that order. It
 * also depends on the difficulty and game-speed settings that ActualTurns reads live. Once the
 * post-end-game flag is set and the day has reached the apocalypse arrival day, lookups wrap the
 * day around the total length of the enabled, non-apocalypse periods.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class SeasonPeriod
{
	public bool Disabled;
	public bool SkipBoss;

	public int Year;
	public Season Season;

	public int Turns;

	/// <summary>
	/// Summer, autumn and winter periods lose NTurnsToRemoveOnDifficulty turns per step of the
	/// difficulty modifier and gain the base and relax bonuses; other seasons keep Turns. Example:
	/// Turns 10, remove 1, modifier 2, add 3, not relax gives 10 - 2 + 3 = 11 before the speed
	/// adjustment.
	/// </summary>
	public int ActualTurns
    {
        get
        {
			var retValue = Turns;
			if(Season == Season.AUTUMN || Season == Season.SUMMER || Season == Season.WINTER)
            {
				var diffMod = Game.I.difficultyHandler.DifficultyModifier;
				retValue -= YearController.I.SeasonSequence.NTurnsToRemoveOnDifficulty * (int)diffMod;
				retValue += YearController.I.SeasonSequence.NTurnsToAddToBaseSeasons;
				if (Game.I.difficultyHandler.GetCurrentDifficultyChoice() == DifficultyChoice.RELAX)
					retValue += YearController.I.SeasonSequence.NTurnsToAddAtRelaxMode;
			}
			// The game-speed adjustment applies to every season, after the difficulty terms.
			retValue = GameSpeedHandler.II.Adjust(retValue);
            return retValue;
        }
    }

	public bool IsHot => Game.I.yearController.IsHotSeason(Season);
}

[System.Serializable]
public class SeasonPeriodList
{
	public int NTurnsToAddToBaseSeasons;
	public int NTurnsToAddAtRelaxMode;
	public int NTurnsToRemoveOnDifficulty;

	public SeasonPeriod[] Periods; // sorted in chronological order

	public int NSeasonsInYear(int year)
    {
        var ret = 0;
        for (int i = 0; i < Periods.Length; i++)
        {
            var per = Periods[i];
            if (!per.Disabled)
            {
				if (per.Year == year)
					ret++;
			}
		}

		return ret;
    }

	public bool IsPostEndGame(int absDay)
    {
        if (!Game.I.saveData.postEndGame) return false;

		if (absDay < Game.I.eventController.apocalypseController.DayOfArrival)
			return false;

		return true;
	}

	int AdjustForPostEndGame(int absDay)
    {
        if (IsPostEndGame(absDay))
        {
			// Example: with 40 enabled non-apocalypse turns, day 95 maps to day 15, so the earlier
			// calendar replays.
			return absDay % TotalTurns(skipApocalypse: true);
		}
        else
        {
			return absDay;
		}
	}

	public SeasonPeriod PeriodAt(int absDay)
    {
		absDay = AdjustForPostEndGame(absDay);
		
		var res = 0;
        for (int i = 0; i < Periods.Length; i++)
        {
            var per = Periods[i];
            if (!per.Disabled)
            {
				res += per.ActualTurns;
				if (absDay < res)
					return per;
			}
		}

		// this is to be safe, to avoid endless exception path
		return Periods[Periods.Length - 1];
	}

	public int DayInSeasonAt(int absDay)
    {
		absDay = AdjustForPostEndGame(absDay);
		
		var res = 0;
		for (int i = 0; i < Periods.Length; i++)
		{
			var per = Periods[i];
			if (!per.Disabled)
			{
				res += per.ActualTurns;
				// The last array slot also matches a day past the end, so the offset can exceed
				// that period's length instead of failing. The throw below is reached only when
				// the last period is disabled or the array is empty.
				if (absDay < res || i == Periods.Length-1)
				{
					// The offset is counted from the period's first day, which is res minus
					// ActualTurns. Example: with periods of 5 and 7 turns, day 8 gives res 12, a
					// start of 5 and a result of 3.
					return (absDay - (res - (per.ActualTurns)));
				}
			}
		}

		throw new System.Exception("No Period found!");
	}

	public int DaysToNextSeasonAt( int absDay)
    {
		var per = PeriodAt(absDay);
		var inSeasonIndex = DayInSeasonAt(absDay);
		// Both calls apply the post-end-game wrap themselves, so absDay is passed in raw. Example:
		// in a 7-turn period at offset 3, 4 days remain.
		return per.ActualTurns - inSeasonIndex;
    }

	public int DayInYearAt(int absDay)
	{
		absDay = AdjustForPostEndGame(absDay);
		
		var days = 0;
		var currYear = 0;
		var lastYearTurns = 0;

		for (int i = 0; i < Periods.Length; i++)
		{
			var per = Periods[i];
			if (!per.Disabled)
			{
				// lastYearTurns accumulates the turns of the current year's periods and restarts
				// whenever a period's Year differs from the one before it.
				if(per.Year != currYear)
                {
					lastYearTurns = 0;
					currYear = per.Year;
                }
				lastYearTurns += per.ActualTurns;
				days += per.ActualTurns;

				if (absDay < days)
				{
					var actualIndex = (absDay - (days - (per.ActualTurns)));

					// The result is the turns of earlier periods in the same year plus the offset
					// inside this one.
					return (lastYearTurns - per.ActualTurns) + actualIndex;
				}
			}
		}

		Debug.LogError($"No period found! Forcing last value {lastYearTurns}");

		return lastYearTurns;
	}

	public int TotalTurnsOfYear(int year)
    {
		var ret = 0;
		for (int i = 0; i < Periods.Length; i++)
		{
			var per = Periods[i];
			if (!per.Disabled && per.Year == year)
			{
				ret += per.ActualTurns;
			}
		}
		return ret;
	}

	public int TotalTurnsInYearAt(int absDay)
    {
		var year = YearAt(absDay);
		return TotalTurnsOfYear(year);
    }

	public Season SeasonAt(int absDay)
	{
		var per = PeriodAt(absDay);

		return per.Season;
	}

	public int YearAt(int absDay)
	{
		var per = PeriodAt(absDay);

		return per.Year;
	}

	public int TotalYears()
	{
		// Counts years as the highest Year plus one, including disabled periods. An empty Periods
		// array makes Max throw.
		return Periods.Max(x => x.Year)+1;
	}

	public int TotalTurnsUpToYear(int year)
    {
		var ret = 0;
		for(int i = 0; i<Periods.Length; i++)
        {
			var per = Periods[i];
			// The sum includes the given year itself.
			if (!per.Disabled && per.Year <= year)
				ret += per.ActualTurns;
		}

		return ret;
    }

	/// <summary>
	/// considerDisabledToo adds disabled periods back in. skipApocalypse drops APOCALYPSE periods;
	/// the post-end-game wrap uses that total as its cycle length.
	/// </summary>
	public int TotalTurns( bool considerDisabledToo = false, bool skipApocalypse = false)
	{
		var ret = 0;

		for (int i = 0; i < Periods.Length; i++)
		{
			var per = Periods[i];

            if (!considerDisabledToo && per.Disabled)
                continue;

			if (skipApocalypse && per.Season == Season.APOCALYPSE)
				continue;

			ret += per.ActualTurns;
		}
		return ret;
	}
}
