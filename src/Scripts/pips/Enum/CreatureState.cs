/// <summary>
/// Whether a creature is normal, dead or busy, numbered 0 to 2.
/// </summary>
public enum CreatureState {
	Normal,
	Dead,
	Busy,
};
