/*
 * Trait categories for buildings, terrains, resources, creatures and events, with NONE first at 0.
 */
using UnityEngine;



public enum TraitType
{
    NONE,
    Building_Trait,
    Terrain_Trait,
    Resource_Tag,
    Creature_Label,
    Creature_Quirk,
    Event_Tag
}
