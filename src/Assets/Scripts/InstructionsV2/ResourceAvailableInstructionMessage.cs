/*
 * An InstructionMessage subclass that declares no members.
 */
using UnityEngine;

public class ResourceAvailableInstructionMessage : InstructionMessage
{


}
