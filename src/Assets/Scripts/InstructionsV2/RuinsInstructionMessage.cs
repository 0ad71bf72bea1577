/*
 * An InstructionMessage subclass with no overrides or fields.
 */
using UnityEngine;

public class RuinsInstructionMessage : InstructionMessage
{


}
