/// <summary>
/// Which expansions (content packs) this copy of the game holds. The base game is always there; an expansion
/// comes with the store platform's ownership of it, and the Steam user here (the Steamworks stand-in's) owns none,
/// so no expansion is owned. NONE marks content that belongs to no pack: never shown.
/// </summary>
public static class ExpansionChecker
{
    public static bool HasExpansion(GameExpansion expansion)
    {
        return expansion == GameExpansion.BASE;
    }
}
