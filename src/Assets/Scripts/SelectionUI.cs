/*
 * Game-world element that holds one SpriteRenderer for other code to use.
 */
using UnityEngine;

public class SelectionUI : GameWorldElement
{
	public SpriteRenderer SR;
}
