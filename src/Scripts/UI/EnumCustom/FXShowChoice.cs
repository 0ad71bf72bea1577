/// <summary>
/// Choices for where a visual effect appears relative to its targets.
/// </summary>
public enum FXShowChoice {
	Global,
	FirstTarget,
	InMiddle,
	InMiddleY,
	OnePerTarget,
    OnSharedTarget,
	FirstCreature,
};
