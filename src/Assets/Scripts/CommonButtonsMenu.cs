/*
 * A hiding menu of shared buttons whose graphs, prophecy and boons buttons are shown or hidden by
 * config, unlock state and input device. The mouse-and-keyboard and controller setups each have
 * their own prophecy and boons button, so at most one of each pair is active. With a controller,
 * LateUpdate keeps a lazily cached focus group and passes its last active button to the
 * focus-change check every frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static MonoExtensions;
using static Game;

public class CommonButtonsMenu : HidingMenuHandler
{
    public GameObject graphsButtonGO;
    public GameObject prophecyButtonGO;
    public GameObject BoonsButton;
    
    public GameObject prophecyButtonGO_Controller;
    public GameObject BoonsButton_Controller;
    
    /// <summary>
    /// Cached on the first controller frame after the game has started.
    /// </summary>
    private Ref<SelectableFocusGroup> focusGroup;

    private void Start()
    {
        if (!GConfig.I.enableGraphs) graphsButtonGO.SetActiveFast(false);
    }

    public void CheckEnabling()
    {
        graphsButtonGO.SetActiveFast(GConfig.I.enableGraphs);
        prophecyButtonGO.SetActiveFast(StaticInput.CurrentInputSystem == InputSystem.MouseAndKeyboard && I.eventController.CanSeeProphecy);
        // Boons buttons also need the mechanic unlocked and at least one boon in the save data.
        BoonsButton.SetActiveFast(
            StaticInput.CurrentInputSystem == InputSystem.MouseAndKeyboard && 
            MechanicsHandler.I.HasUnlocked("Boons") && 
            I.playerGameDetails.saveData.BoonsSaveData.Boons.Count > 0);
        
        prophecyButtonGO_Controller.SetActiveFast(StaticInput.CurrentInputSystem == InputSystem.Controller && I.eventController.CanSeeProphecy);
        BoonsButton_Controller.SetActiveFast(
            StaticInput.CurrentInputSystem == InputSystem.Controller && 
            MechanicsHandler.I.HasUnlocked("Boons") && 
            I.playerGameDetails.saveData.BoonsSaveData.Boons.Count > 0);
    }
    
    private void LateUpdate()
    {
        if (StaticInput.CurrentInputSystem != InputSystem.Controller) return;
        if (!Game.I.GameIsStarted()) return;
        if (focusGroup.isNull)
        {
            focusGroup.Set(GetComponent<SelectableFocusGroup>());
        }
        // While the group has no button list, it is refreshed instead, and the focus check waits
        // until a later frame.
        if (focusGroup.reference.Buttons != null)
        {
            var lastActiveButton = focusGroup.reference.Buttons.LastOrDefault(x => x.isActiveAndEnabled);
            StaticInput.CheckFocusChange_EvenOnMenus(GameInput.focusCommonMenu, focusGroup.reference, lastActiveButton);
            return;
        }
        focusGroup.reference.RefreshButtons();
    }
}
