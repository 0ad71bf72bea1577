/// <summary>
/// Ways to group mini animations: globally, all together, or per target.
/// </summary>
public enum MiniAnimGroupType {
	Global,
	AllTogether,
	OncePerTarget,
};
