namespace Cat.Localization
{
    /// <summary>
    /// Localization keys named in code (nameof gives the key)
    /// </summary>
    public enum LocBattle
    {
        msg_sending_stats,
        msg_sending_logs,
    }
}
