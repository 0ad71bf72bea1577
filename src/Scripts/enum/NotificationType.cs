/// <summary>
/// Fixed values out of declared order: pip_disappear is 9, above both NONE and MAX.
/// </summary>
public enum NotificationType {
	death_nofood = 0,
	death_event = 1,
	death_ruins = 2,
	pip_disappear = 9,
	pip_newborn = 3,
	pip_adult = 4,
	new_home = 7,
	NONE = 5,
	MAX = 6,
}
