/*
 * Shows a difficulty icon and its modifier value as plain text.
 */
using UnityEngine.UI;

public class UIDifficultyModifier : GameUIElement
{
    public Image iconUI;
    public TextUI textUI;
    
    
    public void SetDifficulty(DifficultyChoice diff, float modifier)
    {
        iconUI.sprite = SpritesHandler.Instance.GetIcon(diff);
        textUI.Text = $"{modifier}";
    }
}
