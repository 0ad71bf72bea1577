/*
 * Empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

public class ResearchTreeInstance_Empty : MonoBehaviour
{
}
