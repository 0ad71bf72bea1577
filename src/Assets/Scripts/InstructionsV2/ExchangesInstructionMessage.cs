/*
 * An InstructionMessage subclass that keeps base behaviour and declares no members.
 */
using UnityEngine;

public class ExchangesInstructionMessage : InstructionMessage
{
}
