/*
 * An InstructionMessage subclass with an empty body.
 */
using UnityEngine;

public class ResearchInstructionMessage : InstructionMessage
{


}
