/*
 * An InstructionMessage subclass that adds nothing to the base class.
 */
using UnityEngine;

public class InitialInstructionMessage : InstructionMessage
{

}
