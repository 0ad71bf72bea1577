/*
 * An InstructionMessage subclass that keeps base behaviour and adds no members.
 */
using UnityEngine;

public class EventClassAppearsInstructionMessage : InstructionMessage
{


}
