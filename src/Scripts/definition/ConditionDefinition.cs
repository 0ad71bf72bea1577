/*
 * Kinds of condition: a built building, a village animal, or pip traits and jobs.
 */
using UnityEngine;

public enum ConditionType
{
	BuiltBuilding,
	AnimalInVillage,
	TraitInPips,
	JobInPips
}
