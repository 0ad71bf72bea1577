using UnityEngine;

/// <summary>
/// The speed of the story: how many turns its rhythms (event spacing, durations, costs) take.
/// Adjust stretches a number of turns by the current speed.
/// </summary>
public class GameSpeedHandler : MonoSingleton<GameSpeedHandler>, IClearable
{
    // Turns taken per NORMAL turn, by GameSpeedChoice.
    private static readonly float[] speedMultipliers = { 0.25f, 0.5f, 1f, 1.5f, 2f };

    public GameSpeedChoice CurrentSpeedChoice { get; private set; } = GameSpeedChoice.NORMAL;

    public float SpeedMultiplier => speedMultipliers[Mathf.Clamp((int)CurrentSpeedChoice, 0, speedMultipliers.Length - 1)];

    public void SetSpeedChoice(GameSpeedChoice speedChoice)
    {
        CurrentSpeedChoice = speedChoice;
    }

    /// <summary>
    /// The value stretched by the speed; factor weighs how much the speed counts (1: fully, 0: not at all);
    /// adjustMinBy, when not negative, is the most the value may be lowered by.
    /// </summary>
    public int Adjust(int value, float factor = 1f, int adjustMinBy = -1)
    {
        float multiplier = 1f + (SpeedMultiplier - 1f) * factor;
        int adjusted = Mathf.RoundToInt(value * multiplier);
        if (adjustMinBy >= 0) adjusted = Mathf.Max(adjusted, value - adjustMinBy);
        return value > 0 ? Mathf.Max(adjusted, 1) : adjusted;
    }

    public void Clear()
    {
        SetSpeedChoice(TConfig.I.forcedSpeed);
    }
}
