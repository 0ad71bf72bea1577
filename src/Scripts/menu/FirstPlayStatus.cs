/// <summary>
/// Status values for a first play, starting from Empty at 0.
/// </summary>
public enum FirstPlayStatus {
	Empty,
	AnalyticsCheck,
};
