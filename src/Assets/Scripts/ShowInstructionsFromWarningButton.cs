/*
 * Shows the instructions a warning pointed to, through the assigned instructions handler.
 */
using UnityEngine;
using static Game;


public class ShowInstructionsFromWarningButton : AbstractMenuButton
{
    public InstructionsHandler instructionsHandler;

    public override void PerformLogic(bool isOn)
    {
        instructionsHandler.ActualShowWarnedInstructions();
    }
}
