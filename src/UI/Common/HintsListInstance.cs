using UnityEngine;

// One hint in the list of the hints handler: its number and name, marked new until shown; clicking it jumps to it.
public class HintsListInstance : AbstractMenuButton
{
    public TextUI numberTextUI;
    public TextUI nameTextUI;
    public GameObject newIcon;

    private InstructionsHandler handler;
    private InstructionMessage instruction;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }

    public void Initialise(InstructionsHandler handler, int number)
    {
        this.handler = handler;
        numberTextUI.Text = (number + 1).ToString().PadLeft(3, '0');
    }

    public void SetInstruction(InstructionMessage instruction)
    {
        this.instruction = instruction;
        nameTextUI.Text = instruction.GetPrettyName();
        if (newIcon != null) newIcon.SetActiveFast(!instruction.WasAlreadyShown());
    }

    public override void PerformLogic(bool isOn)
    {
        if (handler != null && instruction != null)
        {
            handler.JumpManualTo(instruction);
        }
    }
}
