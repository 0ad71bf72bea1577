// Where the gems on a scale come from (ScalesHandler.GetGemValue sums them by type)
public enum GemType
{
    Threat,
    Resources,
    Buildings,
    Elder,
    Terrains,
    Creatures,
    Boss,
    Production,
    VillageSize,
    Boon,
    Difficulty,
}
