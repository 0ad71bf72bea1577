/*
 * An InstructionMessage subclass with an empty body and no overrides.
 */
using UnityEngine;

public class EventChangesScaleInstructionMessage : InstructionMessage
{


}
