using Cat.Localization;
using UnityEngine.UI;

// The mastery an elder has reached: one mark per mastery level, lit up to the level, and its name.
// A negative level (not known yet) hides it.
public class MasteryLevelUI : GameUIElement
{
    // Percent of threat each mastery level adds to the hardest difficulty
    public const int MASTERY_LEVEL_INCREASE = 10;

    public Image[] levelImages;
    public TextUI levelTextUI;
    public PulseColor reachedColor = PulseColor.WHITE;
    public PulseColor notReachedColor = PulseColor.GRAYED_OUT;

    public void Initialise()
    {
        if (levelImages == null || levelImages.Length == 0)
        {
            levelImages = GetComponentsInChildren<Image>(true);
        }
    }

    public void Refresh(int masteryLevel)
    {
        if (masteryLevel < 0)
        {
            Hide();
            return;
        }
        Show();
        for (int i = 0; i < levelImages.Length; i++)
        {
            levelImages[i].SetActive(i < DifficultyHandler.MAX_MASTERY);
            levelImages[i].material = Game.I.materialHelper.GetUIMaterial(i < masteryLevel ? reachedColor : notReachedColor);
        }
        levelTextUI.Text = LocalizationEngine.GetText("mastery_level", masteryLevel.ToString());
    }
}
