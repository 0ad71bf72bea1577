/*
 * A subclass of TextUI that adds no members of its own.
 */
using TMPro;
using UnityEngine;


public class AnimatedTextUI : TextUI
{
}
