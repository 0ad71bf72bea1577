/*
 * Marks a spot in the scene with a public flag for whether it is taken.
 */
using UnityEngine;

public class WorldSlot : MonoBehaviour
{
    public bool occupied;
}
