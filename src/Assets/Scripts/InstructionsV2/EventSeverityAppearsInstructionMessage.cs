/*
 * An InstructionMessage subclass with no fields, methods or overrides.
 */
using UnityEngine;

public class EventSeverityAppearsInstructionMessage : InstructionMessage
{


}
