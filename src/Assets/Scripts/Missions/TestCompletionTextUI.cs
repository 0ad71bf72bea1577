/*
 * Test loop that, forever, switches the AnimatedTextUI on the same GameObject between two long
 * strings each second, using the in-game character text box style.
 */
using System.Collections;
using UnityEngine;

public class TestCompletionTextUI : MonoBehaviour {
	IEnumerator Start()
	{
		while(true)
		{
			var textUI = GetComponent<AnimatedTextUI>();
			textUI.AnimateText("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA", TextBoxType.InGameCharacter);
			yield return new WaitForSeconds(1f);
			textUI.AnimateText("BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB", TextBoxType.InGameCharacter);
			yield return new WaitForSeconds(1f);
		}
	}
}
