/*
 * Declares no members of its own; all behaviour comes from MonoSingleton.
 */
using UnityEngine;

public class BuildingsFeedbackContainer : MonoSingleton<BuildingsFeedbackContainer> {
}
