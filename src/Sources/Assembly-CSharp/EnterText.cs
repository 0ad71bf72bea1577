/*
 * Keyboard text entry component that edits a string of at most 12 characters and shows a blinking
 * "_" cursor. It ends on Enter with text present or on any button press, reports the result
 * through onFinalizeText, and then destroys itself. Callers poll GetCurrentText for the displayed
 * string.
 */
using System;
using UnityEngine;

public class EnterText : MonoBehaviour
{
	public string GetCurrentText()
	{
		return this.currentOutputString;
	}

	public void Initialise(string startingString, bool allowSpace = false)
	{
		this.switchTime = 0f;
		this.startingString = startingString;
		this.currentString = startingString;
		this.switchPhase = 0f;
		this.waitString = "";
		this.waitingForFirstDigit = true;
		this.allowSpace = allowSpace;
	}

	private void Update()
	{
		if (OConfig.Instance.IsAsianLanguage)
		{
			Input.imeCompositionMode = IMECompositionMode.On;
		}
		// Any button press finalizes right away, even with no text typed. The starting string is
		// then used.
		if (StaticInput.ButtonAnyDown)
		{
			this.FinalizeText();
			return;
		}
		bool modify = false;
		bool activity = false;
		string inputString = Input.inputString;
		for (int i = 0; i < inputString.Length; i++)
		{
			char c = inputString[i];
			if (!this.allowSpace && c == ' ')
			{
				continue;
			}
			if (c == '\b')
			{
				this.CheckFirstDigit();
				if (this.currentString.Length != 0)
				{
					this.currentString = this.currentString.Substring(0, this.currentString.Length - 1);
					this.switchTime = 0f;
					this.switchPhase = 0f;
					this.waitString = "";
				}
				modify = true;
			}
			else if (c == '\n' || c == '\r')
			{
				// Enter on an empty string is ignored, so the player can't confirm nothing by
				// pressing Enter.
				if (this.currentString.Length > 0)
				{
					this.FinalizeText();
					return;
				}
			}
			else if (this.currentString.Length < this.MAX_LENGTH)
			{
				// On the first edit the starting string is cleared, so typing replaces it rather
				// than appending.
				this.CheckFirstDigit();
				this.currentString += c.ToString();
				this.switchTime = 0f;
				this.switchPhase = 0f;
				this.waitString = "";
				Game.I.audioController.Play("ui_text_digit", 0f, 0f, false, false);
				modify = true;
			}
		}
		if (!this.lastInputString.Equals(Input.inputString))
		{
			activity = true;
		}
		this.lastInputString = Input.inputString;
		this.switchTime += Time.deltaTime;
		// Every 0.5 s the phase toggles between 0 and 1, and phase 1 shows "_". Any edit resets it
		// to phase 0 with no cursor.
		if ((double)this.switchTime > 0.5)
		{
			this.switchTime = 0f;
			this.switchPhase = Mathf.Repeat(this.switchPhase + 1f, 2f);
			if (this.switchPhase == 0f)
			{
				this.waitString = "";
			}
			else
			{
				this.waitString = "_";
			}
		}
		// At the 12-character limit the cursor is not appended, so the displayed text never
		// exceeds 12 characters.
		if (this.currentString.Length < this.MAX_LENGTH)
		{
			this.currentOutputString = this.currentString + this.waitString;
		}
		else
		{
			this.currentOutputString = this.currentString;
		}
		// The change callback fires only when text was edited and the raw input differs from the
		// previous frame's.
		if (modify && activity && this.onTextChanged != null)
		{
			this.onTextChanged(this.currentString);
		}
	}

	private void CheckFirstDigit()
	{
		if (this.waitingForFirstDigit)
		{
			this.waitingForFirstDigit = false;
			this.currentString = "";
		}
	}

	private void FinalizeText()
	{
		// An empty result falls back to the starting string. The callback runs before Destroy, so
		// listeners can still read GetCurrentText.
		if (string.IsNullOrEmpty(this.currentString))
		{
			this.currentOutputString = this.startingString;
		}
		else
		{
			this.currentOutputString = this.currentString;
		}
		if (this.onFinalizeText != null)
		{
			this.onFinalizeText();
		}
		UnityEngine.Object.Destroy(this);
	}

	private readonly int MAX_LENGTH = 12;

	public string currentOutputString;

	public string currentString;

	private string startingString;

	private float switchTime;

	private float switchPhase;

	private string waitString;

	public Action<string> onTextChanged;

	public Action onFinalizeText;

	private bool waitingForFirstDigit;

	private string lastInputString = "";

	private bool allowSpace;
}
