/*
 * Keeps a title and its shadow text equal, by literal text or localization key.
 */
using UnityEngine;

public class UITitle : MonoBehaviour
{
	public TextUI text;

	public TextUI textShade;

	public void SetText(string s)
	{
		text.Text = s;
		textShade.Text = s;
	}

	public void SetLocKey(string key)
	{
		text.SetKey(key);
		textShade.SetKey(key);
	}
}
