/// <summary>
/// Affinity condition choices; AllMustMatch is the same value as Full.
/// </summary>
public enum AffinityConditionChoice
{
	Full,
	AtLeastOne,
	Raw,
	AllMustMatch = Full,
}
