/*
 * Three placement states for side mists: forward, back or hidden.
 */
using UnityEngine;

public enum SideMistsPosition 
{
	Forward,
	Back,
	Hidden
}
