/// <summary>
/// Affinity effect choices, numbered from zero; the default value is Undefined.
/// </summary>
public enum AffinityEffectChoice
{
	Undefined,
	SingleBonus,
	MultiBonus,
	SingleMalus,
	FullOrZero,
	ParametricBonus,
	Depleting,
}
