/*
 * Loads three display options from the saved options into OConfig at start, syncs their toggle
 * buttons, and makes each toggle write its new value back, refresh all building feedback and save.
 * Each frame it also updates the advanced interaction handler and mirrors its manual-picking state
 * on a toggle.
 */
using UnityEngine;

public class ViewToggles : MonoBehaviour
{
	public ToggleActionButton toggleWarnings;

	public ToggleActionButton toggleActionSlotsAlways;
	public ToggleActionButton toggleSpecialActionsAlways;
	public ToggleActionButton togglePipSelectionMode;
	public ToggleActionButton toggleHighlightActive;
	public ToggleActionButton toggleHitpoints;

	[Header("Dana")]
	public ToggleActionButton pipPickingStatusToggle;
	public ToggleActionButton advancedUIStatusToggle;
	public ToggleActionButton pickActionStatusToggle;
	public ToggleActionButton advancedActionStatusToggle;
	public ToggleActionButton forceActionStatusToggle;

	private void Start() {

		// Each option follows the same pattern: read the saved bool into OConfig, show it on the
		// toggle, then, on change, store it, refresh building feedback and save immediately.
		OConfig.Instance.showActionSlotsAlways      = Game.I.saveSystemOptions.GetBool("showActionSlotsAlways");
		toggleActionSlotsAlways.OverrideStatus(OConfig.Instance.showActionSlotsAlways);
		toggleActionSlotsAlways.actionToggle = delegate (bool b) {
			OConfig.Instance.showActionSlotsAlways = b;
			Game.I.buildingsHandler.RefreshAllBuildingsFeedback();

			Game.I.saveSystemOptions.SetBool("showActionSlotsAlways", b);
			Game.I.saveSystemOptions.Save();
		};

		OConfig.Instance.showSpecialActionsAlways   = Game.I.saveSystemOptions.GetBool("showSpecialActionsAlways");
		toggleSpecialActionsAlways.OverrideStatus(OConfig.Instance.showSpecialActionsAlways);
		toggleSpecialActionsAlways.actionToggle = delegate (bool b) {
			OConfig.Instance.showSpecialActionsAlways = b;
			Game.I.buildingsHandler.RefreshAllBuildingsFeedback();

			Game.I.saveSystemOptions.SetBool("showSpecialActionsAlways", b);
			Game.I.saveSystemOptions.Save();
		};

		OConfig.Instance.showHitpoints				= Game.I.saveSystemOptions.GetBool("showHitpoints");
		toggleHitpoints.OverrideStatus(OConfig.Instance.showHitpoints);
		toggleHitpoints.actionToggle = delegate (bool b) {
			OConfig.Instance.showHitpoints = b;
			Game.I.buildingsHandler.RefreshAllBuildingsFeedback();

			Game.I.saveSystemOptions.SetBool("showHitpoints", b);
			Game.I.saveSystemOptions.Save();
		};
	}


	private void Update() {

		AdvancedInteractionHandler.Update();
		// Overridden every frame, so the toggle follows ManualPickingOn however that flag changes.
		pipPickingStatusToggle.OverrideStatus(AdvancedInteractionHandler.ManualPickingOn);
	}
}
