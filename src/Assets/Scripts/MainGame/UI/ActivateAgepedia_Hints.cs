/// <summary>
/// Agepedia entry for hint HintID: it is available only once that hint is unlocked, and activating
/// it plays a click and opens the navigable instructions at that hint.
/// </summary>
public class ActivateAgepedia_Hints : ActivateAgepedia
{
	public int HintID;

	public override bool CanShowInAgepedia
	{
		get
		{
			if (Game.I.instructionsHandler.IsUnlocked(HintID) == false)
				return false;

			return true;
		}
	}

	public override void Activate()
	{
		if (!CanShowInAgepedia)
			return;

		Game.I.audioController.Play("ui_button_click");
		Game.I.instructionsHandler.ShowAllInstructionsNavigable(HintID);
	}
}
