// An animation ticked by SyncAnimationsHandler at the shared rate of its speed
public interface IAnimation {
    // The time the animation counts from (the game's time, or its own)
    float GetTimer(float time);
    void TickNextFrame(float time, int sharedFrameIndex);
}
