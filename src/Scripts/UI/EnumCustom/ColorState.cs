/// <summary>
/// Display states for UI elements, such as good, bad or grayed out.
/// </summary>
public enum ColorState {
	Default,
	Good,
	Bad,
	Disabled,
	Enabled,
	GrayedOut,
};
