public static class IntHelper
{
    /// <summary>
    /// Moves value by step, wrapping around within [min, max]
    /// </summary>
    public static void Loop(ref this int value, int step, int min, int max)
    {
        int range = max - min + 1;
        if (range <= 0)
        {
            value = min;
            return;
        }
        value = min + (((value - min + step) % range) + range) % range;
    }
}
