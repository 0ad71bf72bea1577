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
		TouchScreenKeyboard.Open(Game.I.playerGameDetails.playerElderName);
	}
}
