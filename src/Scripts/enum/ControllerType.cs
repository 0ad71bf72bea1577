/// <summary>
/// The controller families that the code tells apart, numbered 0 to 3.
/// </summary>
public enum ControllerType {
	Xbox,
	Joycon,
	PlayStation,
	Steam,
}
