/*
 * A menu button holding a name-entry reference; Awake runs the base setup, then sets
 * isEnabledDuringPause.
 */
using UnityEngine;
using UnityEngine.UI;


public class AdvanceAfterNameInputButton : AbstractMenuButton
{
    public EnterPlayerNameGUI enterPlayerNameGui;

    public override void Awake()
    {
        base.Awake();

        isEnabledDuringPause = true;
    }
}
