/*
 * A TurnInstructionMessage subclass with no extra fields or overrides.
 */
using UnityEngine;

public class ChildrenInstructionMessage : TurnInstructionMessage
{
}
