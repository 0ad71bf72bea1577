/*
 * Opens the touch keyboard prefilled with the elder name and polls it each frame while it is
 * visible. The text is saved only when the keyboard closes with Done; cancelling keeps the old
 * name.
 */
using System.Collections;
using UnityEngine;

public class MobileKeyboard : InteractableUIElement
{
	#region Initialisation
	public override void Awake()
	{
		base.Awake();
	}
	#endregion

	public override void Activate()
	{
		TouchScreenKeyboard keyboard = TouchScreenKeyboard.Open(Game.I.playerGameDetails.playerElderName);
		StartCoroutine(ReadKeyboard(keyboard));
	}

	private IEnumerator ReadKeyboard(TouchScreenKeyboard keyboard)
	{
		while (keyboard != null && keyboard.status == TouchScreenKeyboard.Status.Visible)
			yield return null;
		if (keyboard != null && keyboard.status == TouchScreenKeyboard.Status.Done)
			Game.I.playerGameDetails.playerElderName = keyboard.text;
	}
}
