/// <summary>
/// Levels of having seen an entry, with NONE set apart at 10.
/// </summary>
public enum GEDSeenState {
	Examined,
	Encountered,
	Unlocked,
	UnlockedAtEnd,

	NONE = 10,
};
