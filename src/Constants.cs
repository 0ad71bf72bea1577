public static class Constants
{
    /// <summary>
    /// Number of profile save slots (game, options, stats and profile saves are kept per slot)
    /// </summary>
    public const int NSaveSlots = 3;
}
