/*
 * Base of the turn-based hint panels here; adds nothing to InstructionMessage.
 */
using UnityEngine;

public class TurnInstructionMessage : InstructionMessage
{
}
