// The part of the agepedia's custom area that tells how a locked definition unlocks; hidden for unlocked ones.
public class UnlockTriggerUI : GameUIElement
{
}
