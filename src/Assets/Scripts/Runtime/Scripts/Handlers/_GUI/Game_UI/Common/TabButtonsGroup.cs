/*
 * Keeps one TabButton of a group pressed at a time and tells listeners when tabs are selected or
 * deselected. Initialise gathers the child buttons and registers them in order. HandleTabSelected
 * then releases the previous button, presses the new one and, unless only the visual state is
 * wanted, fires onTabSelection and the button's action. Update either cycles tabs on controller
 * prev/next input or, when focusAction is set, passes focus changes to StaticInput. The first tab
 * ever selected becomes defaultSelection, which OnEnable can restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class TabButtonsGroup : GameUIElement
{
	public bool autoSelectFirst = true;
	public bool autoSetTabIndices = true;
	[Header("Options")]
	public bool resetToDefaultOnEnable = false;
    public bool canUnselect;
    public bool canReselect;
    public TabButton currentSelection;
	public Action<TabButton> onTabSelection;
	public Action<TabButton> onTabDeselection;
	public List<TabButton> buttons = new List<TabButton>();
	private TabButton defaultSelection;
	public bool researchTabsFix;

    public bool onlyWhenFocusingOnConnectedFocusGroup;
    public InputFocusGroupNonGeneric connectedFocusGroup;
    public GameInput focusAction;
    public bool ControllerTabNavigationEnabled;

	public void Initialise(GameObject ignoringGo = null)
    {
        // The true argument includes inactive children, so hidden tabs also get indices; Prev and
        // Next later skip them by activeInHierarchy.
        TabButton[] allTabButtons = GetComponentsInChildren<TabButton>(true);

        foreach (TabButton tabButton in allTabButtons)
        {
			if (tabButton.gameObject != ignoringGo)
			{
				RegisterTabButton(tabButton);
				// Both options only mark the button toggleable; the group's own
				// canUnselect/canReselect flags decide what a repeated click does.
				if (canUnselect)
				{
					tabButton.isToggleable = true;
				}

				if (canReselect)
				{
					tabButton.isToggleable = true;
				}
			}


        }

        // Only presses a currentSelection that is already assigned before Initialise runs; nothing
        // here picks the first button.
        if (autoSelectFirst && currentSelection != null)
        {
            currentSelection.KeepPressed(true, true, canReselect);
            defaultSelection = currentSelection;
        }
    }

    public void RegisterTabButton(TabButton tabButton)
    {
		// Indices follow registration order, so the third button registered gets tabGroupIndex 2,
		// matching its position in buttons.
		if (autoSetTabIndices) tabButton.tabGroupIndex = buttons.Count;
        buttons.Add(tabButton);
    }

    public void HandleTabSelected(TabButton tabButton, bool performLogic = true)
    {
        // The old tab is released first, so in the unselect case below it stays released.
        if (currentSelection != null)
        {
            currentSelection.KeepPressed(false, false, canReselect);
        }

		if (defaultSelection == null) defaultSelection = tabButton;

		// Clicking the already selected tab with canUnselect clears the selection and fires
		// deselection instead of selection.
		if (canUnselect && currentSelection == tabButton)
        {
			if(performLogic) onTabDeselection.Trigger(currentSelection);
			currentSelection = null;
            return;
        }
        else if (canReselect && currentSelection == tabButton)
        {
            // With performLogic false, a reselect falls through and simply re-presses the same
            // button without firing anything.
            if (performLogic)
            {
                onTabSelection.Trigger(currentSelection);
                currentSelection.action.Trigger();
                return;
            }
        }

        currentSelection = tabButton;
        currentSelection.KeepPressed(true, false, canReselect);

		if (performLogic)
		{
			onTabSelection.Trigger(currentSelection);
			currentSelection.action.Trigger();
		}
    }

    /// <summary>
    /// Changes only the pressed state and currentSelection, without firing onTabSelection or the
    /// tab's action.
    /// </summary>
    public void HandleTabVisualSelected(TabButton tabButton)
    {
        HandleTabSelected(tabButton, false);
    }

	void OnEnable()
	{
		// defaultSelection exists only after a first selection, so the first enable before any
		// selection does nothing.
		if (resetToDefaultOnEnable && defaultSelection != null)
		{
			HandleTabSelected(defaultSelection, true);
		}
	}

	void OnDisable()
	{
	}



    void Update()
    {
        // Looked up lazily each frame until found, so a group created before its parent focus
        // group is still picked up.
        if (connectedFocusGroup == null)
        {
            connectedFocusGroup = GetComponentInParent<InputFocusGroupNonGeneric>();
        }
        
        // With no focusAction, the group handles tab cycling itself; otherwise it only forwards
        // focus changes.
        if (focusAction == GameInput.NONE)
        {
            if (ControllerTabNavigationEnabled 
                && StaticInput.CurrentInputSystem == InputSystem.Controller
                && (!onlyWhenFocusingOnConnectedFocusGroup || FocusGroupStatics.CurrentlyFocused == connectedFocusGroup))
            {
                // With researchTabsFix, tab keys are ignored unless a ResearchFocusGroup has focus
                // and the research tree is open.
                if (researchTabsFix && (!(FocusGroupStatics.CurrentlyFocused is ResearchFocusGroup) || !Game.I.researchTree.IsOpen))
                {
                    return;
                }
                
                if (StaticInput.InputDown(GameInput.prevTab))
                {
                    Prev();
                }
                if (StaticInput.InputDown(GameInput.nextTab))
                {
                    Next();
                }
            }
        }
        else
        {
            if(Game.I.BuildingPlacementHandler.IsCurrentlyBuilding()) return;

            StaticInput.CheckFocusChange(focusAction, connectedFocusGroup);
        }
        
    }

    void Prev()
    {
        // If no button is kept pressed, IndexOf returns -1; with 3 buttons Prev then starts at -2
        // and wraps to index 1.
        TabButton c = buttons.FirstOrDefault(x => x.IsKeptPressed());
        int iCurrent = buttons.IndexOf(c);
        int i = iCurrent;
        // Example: 4 buttons, current 0, index 3 inactive: i goes -1, wraps to 3, is skipped, and
        // stops at 2.
        do {
            i--;
            if (i < 0)
            {
                i = i + buttons.Count;
            }
                
        } while(!buttons[i].gameObject.activeInHierarchy);

        // If the current tab is the only active one, the loop wraps back to it and nothing is
        // reselected.
        if (i != iCurrent)
        {
            HandleTabSelected(buttons[i]);
        }
    }

    void Next()
    {
        // With no pressed button, iCurrent is -1 and the loop starts at index 0.
        TabButton c = buttons.FirstOrDefault(x => x.IsKeptPressed());
        int iCurrent = buttons.IndexOf(c);
        int i = iCurrent;
        do {
            i++;
            if (i >= buttons.Count)
            {
                i = 0;
            }
                
        } while(!buttons[i].gameObject.activeInHierarchy);

        if (i != iCurrent)
        {
            HandleTabSelected(buttons[i]);
        }
    }
}
