/*
 * A TurnInstructionMessage subclass that adds no behaviour.
 */
using UnityEngine;

public class OracleInstructionMessage : TurnInstructionMessage
{
}
