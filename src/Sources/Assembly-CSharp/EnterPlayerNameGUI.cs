/*
 * Name-entry widget for the player's elder. It stores the configured default name at Awake. On
 * Activate it attaches a fresh EnterText component, mirrors its text every frame while input runs,
 * and on finalize writes the cleaned name into the game's player details.
 */
using System;
using Cat.Localization;
using UnityEngine;

public class EnterPlayerNameGUI : InteractableUIElement
{
	public static EnterPlayerNameGUI I
	{
		get
		{
			return EnterPlayerNameGUI._instance;
		}
	}

	private string DefaultElderName
	{
		get
		{
			return GConfig.I.DefaultElderName;
		}
	}

	public override void Awake()
	{
		EnterPlayerNameGUI._instance = this;
		this.textUi.Text = this.DefaultElderName;
		// Storing the default here means a name is set even if the player never activates the
		// widget.
		Game.I.playerGameDetails.playerElderName = this.textUi.Text;
		base.Awake();
	}

	public override void Activate()
	{
		base.Activate();
		this.StartInput();
	}

	private void StartInput()
	{
		this.enterText = base.gameObject.AddComponent<EnterText>();
		// Starts from an empty string with spaces disallowed.
		this.enterText.Initialise("", false);
		this.textUi.Text = this.enterText.GetCurrentText();
		this.enterText.onFinalizeText += this.HandleFinalizeText;
		this.initialised = true;
	}

	public void Disable()
	{
		base.enabled = false;
	}

	public override void Update()
	{
		base.Update();
		if (this.initialised)
		{
			this.textUi.Text = this.enterText.GetCurrentText();
			if (TConfig.I.CheckCheat(this.textUi.Text))
			{
				ShortMessageGUI.AddMessage(Cat.Localization.LocalizationEngine.GetText("msg_cheat", new string[] { this.textUi.Text }), "cheat", null, false);
			}
			// EnterText destroys itself after finalizing, and Unity's destroyed-object comparison
			// then reports null, which stops the mirroring.
			if (this.enterText == null)
			{
				this.initialised = false;
			}
		}
	}

	private void HandleFinalizeText()
	{
		string elderName = this.enterText.GetCurrentText();
		// An empty entry falls back to the default name. Otherwise underscores are stripped, so
		// "Ann_" becomes "Ann".
		if (string.IsNullOrEmpty(elderName))
		{
			elderName = this.DefaultElderName;
		}
		else if (elderName.Contains("_"))
		{
			elderName = elderName.Replace("_", "");
		}
		this.textUi.Text = elderName;
		Game.I.playerGameDetails.playerElderName = elderName;
		this.initialised = false;
	}

	private static EnterPlayerNameGUI _instance;

	public TextUI textUi;

	private EnterText enterText;

	private bool initialised;
}
