/*
 * Shows one actions panel per tab. Panels come from the child ActionsDictUI components, and their
 * order must match the tab indices. Selecting a tab shows its panel and hides the rest,
 * deselecting hides all of them, and Update passes focus changes for relatedGameInput to the focus
 * group when that is allowed.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class PipActionsMenu : MonoBehaviour
{
    public TabButtonsGroup tabsGroup;

    private SimpleHidingPanel[] tabPanels;

    public bool hasFocusGroup;
    public SelectableFocusGroup focusGroup;
    public GameInput relatedGameInput;

    public void Start()
    {
		// Inactive children are included, and array order follows the hierarchy, so the Nth
		// ActionsDictUI answers tab index N.
		tabPanels = GetComponentsInChildren<ActionsDictUI>(true).ToList().ConvertAll(x => x.GetComponent<SimpleHidingPanel>()).ToArray();

		tabsGroup.Initialise();
		tabsGroup.onTabSelection += HandleTabSelection;
        tabsGroup.onTabDeselection += HandleTabDeselection;
        HideAll();
    }

    private void HandleTabSelection(TabButton tabButton)
    {
        var tabButtonIndex = tabButton.tabGroupIndex;
        // A tab index with no panel hides every panel.
        for (int i = 0; i < tabPanels.Length; i++)
        {
            var p = tabPanels[i];

            if (i == tabButtonIndex)
            {
                ShowPanel(p);
            }
            else
            {
                HidePanel(p);
            }
        }

        // Refreshed after button enabled states change, so focus sees only the shown panel's
        // buttons.
        focusGroup.RefreshButtons();
    }

    private void ShowPanel(SimpleHidingPanel panel)
    {
        panel.DoShow();
        panel.GetComponent<ActionsDictUI>().SetDataShown();
        // Covers inactive buttons too, so a hidden panel keeps none of its buttons enabled.
        foreach (var buttonsComp in panel.GetComponentsInChildren<Button>(true))
        {
            buttonsComp.enabled = true;
        }
    }

    private void HidePanel(SimpleHidingPanel panel)
    {
        panel.DoHide();
        panel.GetComponent<ActionsDictUI>().SetDataHidden();
        foreach (var buttonsComp in panel.GetComponentsInChildren<Button>(true))
        {
            buttonsComp.enabled = false;
        }
    }
   
    private void HandleTabDeselection(TabButton tabButton)
    {
        HideAll();
    }

    public void HideAll()
    {
        for (int i = 0; i < tabPanels.Length; i++)
        {
            var p = tabPanels[i];
            HidePanel(p);
        }
    }

    public void Update()
    {
        // Focus changes are skipped with no focus group, while a building is being placed, or
        // while the tutorial is showing.
        if (!hasFocusGroup)
        {
            return;
        }

        if (Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            return;
        }

        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            return;
        }

        StaticInput.CheckFocusChange(relatedGameInput, focusGroup);

    }
}
