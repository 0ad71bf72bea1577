/*
 * Polls PC input each frame. A pass-turn press skips the event GUI and the pass-turn controller,
 * then advances the day unless game input is blocked or a tutorial that is not turn-ending is
 * showing. Releasing pass-turn, main action or accept stops the pass-turn delay. The Agepedia
 * opens on release only if the same selection was held since the press.
 */
using UnityEngine;

public class PCInputController : MonoBehaviour
{
	public static bool ENABLED = true;

	private ActivateAgepedia startHoldingActivatedAgepedia;

	private void Awake()
	{
		// The flag is read only in Awake, so changing it later leaves already-awake controllers as
		// they are.
		if (!ENABLED)
		{
			base.enabled = false;
		}
	}

	private void Update()
	{
		if (StaticInput.InputDown(GameInput.passTurn))
		{
			Game.I.eventGui.Skip();
			Game.I.passTurnController.Skip();
			// Both skips above run even when game input is blocked; only the day advance is gated.
			if (!InputEnabler.Instance.CanInteract(InputEnabler.InputLayer.GAME))
			{
				return;
			}
			if (GConfig.I.enableTutorialInGame && Game.I.tutorialController.IsCurrentlyShowing() && !Game.I.tutorialController.CurrentTutorialInstance.isTurnEnding)
			{
				return;
			}
			Game.I.ActionGoToNextDay();
		}
		if (StaticInput.InputUp(GameInput.passTurn) || StaticInput.InputUp(GameInput.mainAction) || StaticInput.InputUp(GameInput.accept))
		{
			Game.I.dayTimeAnimation.StopPassTurnDelay();
		}
		if (StaticInput.InputDown(GameInput.optionAgepedia))
		{
			ActivateAgepedia selectedForAgepediaAccess = ActivateAgepedia.selectedForAgepediaAccess;
			if (selectedForAgepediaAccess != null)
			{
				startHoldingActivatedAgepedia = selectedForAgepediaAccess;
			}
		}
		if (!StaticInput.InputUp(GameInput.optionAgepedia))
		{
			return;
		}
		ActivateAgepedia selectedForAgepediaAccess2 = ActivateAgepedia.selectedForAgepediaAccess;
		if (!(selectedForAgepediaAccess2 != null))
		{
			return;
		}
		// If the pointer moved to another item between press and release, nothing opens.
		if (startHoldingActivatedAgepedia == selectedForAgepediaAccess2)
		{
			selectedForAgepediaAccess2.Activate();
			selectedForAgepediaAccess2.RemoveSelection();
		}
	}
}
