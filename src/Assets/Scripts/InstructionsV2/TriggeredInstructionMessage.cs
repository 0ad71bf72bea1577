/*
 * An InstructionMessage subclass that adds nothing of its own.
 */
using UnityEngine;

public class TriggeredInstructionMessage : InstructionMessage
{


}
