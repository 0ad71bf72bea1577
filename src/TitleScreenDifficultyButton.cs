/*
 * One-shot, pause-enabled button that passes its inspector-set difficulty choice to the difficulty
 * handler.
 */
using UnityEngine;

public class TitleScreenDifficultyButton : AbstractMenuButton
{
    public DifficultyChoice choice;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
        isOneShot = true;
    }
    
    public override void PerformLogic(bool isOn)
    {
        Game.I.difficultyHandler.SetDifficultyChoice(choice);
    }
}
