/*
 * Static wrapper over the pass-turn controller's pause counter: Push and Pull adjust it, Clear
 * resets it, On reads it, and each change is logged through Debug.LogError.
 */
using Cat;

public static class Pause
{
    public static bool On => Game.I.passTurnController.PauseCounter.On;
    
    public static void Push()
    {
        Game.I.passTurnController.PauseCounter.Push();
        Debug.LogError("PUSH - Pause counter: " + Game.I.passTurnController.PauseCounter.Value);
    }
    public static void Pull()
    {
        Game.I.passTurnController.PauseCounter.Pull();
        Debug.LogError("PULL - Pause counter: " + Game.I.passTurnController.PauseCounter.Value);
    }
    public static void Clear()
    {
        Game.I.passTurnController.PauseCounter.Clear();
        Debug.LogError("PULL - Pause CLEARED");
    }
}
