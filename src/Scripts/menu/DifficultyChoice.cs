/// <summary>
/// Difficulties run from 0 to 6, with TUTORIAL at 10 and MAX at 11 beyond them.
/// </summary>
public enum DifficultyChoice
{
	RELAX,
	EASY,
	NORMAL,
	HARD,
    HARDER,
    VERYHARD,
    IMPOSSIBLE,
	TUTORIAL = 10,
	MAX = 11,
};
