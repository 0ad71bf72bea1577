/// <summary>
/// Modifier kinds: Damage_Resistance is pinned at 0, and Road_Mod and Storage_Mod follow as 1 and
/// 2.
/// </summary>
public enum ModifierType
{
	Damage_Resistance = 0,
    Road_Mod,
    Storage_Mod,
};
