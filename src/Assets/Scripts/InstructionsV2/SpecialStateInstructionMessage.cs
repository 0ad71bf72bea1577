/*
 * An InstructionMessage subclass that keeps only base behaviour.
 */
using UnityEngine;

public class SpecialStateInstructionMessage : InstructionMessage
{
}
