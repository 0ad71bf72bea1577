/*
 * Inherits everything from InstructionMessage and declares nothing new here.
 */
using UnityEngine;

public class EventAppearsInstructionMessage : InstructionMessage
{

}
