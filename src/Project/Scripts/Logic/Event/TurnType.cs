/// <summary>
/// Turn offsets for EventController.PredictionsAreEnabled(offset): DevAssert checks the current turn, as the game does
/// </summary>
public static class TurnType
{
    public const int DevAssert = 0;
}
