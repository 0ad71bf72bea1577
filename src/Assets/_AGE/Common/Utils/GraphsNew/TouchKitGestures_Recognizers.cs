/*
 * Gesture recognizer states, and a flags enum of swipe directions whose combined members are
 * bitwise unions of the single directions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System;

public enum TKGestureRecognizerState
{
	Possible,
	Began,
	FailedOrEnded,
	RecognizedAndStillRecognizing,
	Recognized
}

[Flags]
public enum TKSwipeDirection
{
	Left = 0x01, 
	Right = 0x02, 
	Up = 0x04,
	/// <summary>
	/// Down is 0x10 rather than 0x08, so Vertical is 0x04|0x10 = 0x14 and All is 0x03|0x14 = 0x17.
	/// </summary>
	Down = 0x10, 
	Horizontal = 0x03,
	Vertical = 0x14, 
	All = 0x17
}
