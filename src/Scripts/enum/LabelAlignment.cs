/// <summary>
/// Whether a label counts as good, neutral or bad.
/// </summary>
public enum LabelAlignment {
	Good,
	Neutral,
	Bad,
}
