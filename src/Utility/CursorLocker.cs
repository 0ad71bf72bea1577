/// <summary>
/// Keeps the cursor inside the game window when the "lock cursor" option is on
/// </summary>
public static class CursorLocker
{
    public static bool IsClamped { get; private set; }

    /// <summary>
    /// Clamps the cursor if the option asks for it (called again when the resolution changes)
    /// </summary>
    public static void ClampCursor()
    {
        IsClamped = OConfig.Instance.clampCursor;
    }

    public static void ReleaseCursor()
    {
        IsClamped = false;
    }
}
