/// <summary>
/// Speeds run from FASTEST at 0 to SLOWEST at 4, and MAX is 5.
/// </summary>
public enum GameSpeedChoice
{
	FASTEST,
	FAST,
	NORMAL,
	SLOW,
	SLOWEST,
	MAX,
};
