/// <summary>
/// Menu button, usable during pause, that advances the tutorial flow to its next instruction.
/// </summary>
public class RemoveInstructionButton : AbstractMenuButton
{
    public override void Awake()
    {
        base.Awake();
        this.isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        this.instructions.TutorialFlowAdvanceToNext();
    }

    public InstructionsHandler instructions;
}
