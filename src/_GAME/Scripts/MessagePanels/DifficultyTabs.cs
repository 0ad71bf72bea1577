using Cat.Localization;

// The difficulty tabs of the new game menu (a tab group of DifficultyChoiceUIs): the chosen difficulty's tab,
// name and description.
[UnityEngine.RequireComponent(typeof(TabButtonsGroup))]
public class DifficultyTabs : GameUIElement
{
    public TextUI nameTextUI;
    public TextUI descriptionTextUI;

    public void RefreshText(DifficultyChoice choice)
    {
        nameTextUI.Text = LocalizationEngine.GetText($"difficulty_{choice}");
        descriptionTextUI.Text = LocalizationEngine.GetText($"difficulty_{choice}_desc");
        foreach (var choiceUI in GetComponentsInChildren<DifficultyChoiceUI>(true))
        {
            if (choiceUI.difficulty == choice)
            {
                GetComponent<TabButtonsGroup>().HandleTabVisualSelected(choiceUI);
            }
        }
    }
}
