using UnityEngine.UI;

// One line of the game log: the icon and the text of a short message.
public class GameLogInstanceGUI : GameUIElement
{
    public Image iconImage;
    public TextUI textUI;

    public ShortMessageGUI.Message Message { get; private set; }

    public void SetMessage(ShortMessageGUI.Message message)
    {
        Message = message;
        textUI.Text = message.text;
        iconImage.sprite = message.Icon;
        iconImage.SetActive(message.Icon != null);
    }
}
