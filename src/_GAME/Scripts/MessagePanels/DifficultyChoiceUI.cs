// The tab of one difficulty in the new game menu: choosing it sets the game's difficulty.
// The hardest difficulty opens only once the current elder has reached a mastery level.
public class DifficultyChoiceUI : TabButton
{
    public DifficultyChoice difficulty;

    public override void Awake()
    {
        base.Awake();
        action = Choose;
    }

    private void Choose()
    {
        Game.I.difficultyHandler.SetDifficultyChoice(difficulty);
        var tabs = GetComponentInParent<DifficultyTabs>();
        if (tabs != null) tabs.RefreshText(difficulty);
    }

    public void RefreshEnabling()
    {
        bool open = difficulty != DifficultyChoice.VERYHARD
                    || Game.I.elderDefinitionHandler.AdditionalSavedDataForCurrent.reachedMasteryLevel > 0;
        if (open) Enable();
        else Disable();
    }
}
