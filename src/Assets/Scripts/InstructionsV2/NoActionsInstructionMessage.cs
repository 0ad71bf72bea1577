/*
 * An InstructionMessage subclass with no members of its own.
 */
using UnityEngine;

public class NoActionsInstructionMessage : InstructionMessage
{

}
