/*
 * Categories of things that can be produced, with implicit values starting from 0.
 */
using UnityEngine;

public enum ProductionType
{
    Products,
    Creatures,
    Scales,
    Machines,
    ElderTraits,
    Task
}
