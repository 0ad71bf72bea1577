/*
 * Fills a difficulty display with pips, an icon, a label and, for the hardest setting only, a
 * mastery level. Each part is optional and skipped when not assigned.
 */
using Cat.Localization;
using Cat;

public class UIDifficulty : GameUIElement
{
    public UICounter counter;
    public ValuedIconUI valuedIconUI;
    public ValuedIconUI masteryLevelUI;

    public void SetDifficulty(DifficultyChoice diff, int masteryLevel)
    {
        // The counter shows the enum value plus one, so the first difficulty value shows one pip.
        if (counter != null)
            counter.SetNumber((int)diff + 1);
        
        if (valuedIconUI != null)
        {
            valuedIconUI.SetIcon(SpritesHandler.Instance.GetIcon(diff));
            // The label key is "difficulty_" followed by the enum name, and is only set when the
            // icon widget has a text field.
            if(valuedIconUI.textUI != null) valuedIconUI.SetText(LocalizationEngine.GetText($"difficulty_{diff}"));
        }

        if (masteryLevelUI != null)
        {
            // Mastery is shown only for VERYHARD and hidden for every other choice.
            if (diff == DifficultyChoice.VERYHARD)
            {
                masteryLevelUI.Show();
                masteryLevelUI.SetNumber(masteryLevel);
            }
            else
                masteryLevelUI.Hide();
        }
    }

    /// <summary>
    /// Reads both the current choice and the mastery level from the DifficultyHandler singleton and
    /// applies them.
    /// </summary>
    public void SetDifficultyFromCurrent()
    {
        SetDifficulty(MonoSingleton<DifficultyHandler>.II.GetCurrentDifficultyChoice(),
            MonoSingleton<DifficultyHandler>.II.CurrentMasteryLevel());
    }
}
