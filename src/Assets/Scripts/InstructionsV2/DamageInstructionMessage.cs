/*
 * A plain InstructionMessage subclass that keeps all base behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageInstructionMessage : InstructionMessage
{

}
