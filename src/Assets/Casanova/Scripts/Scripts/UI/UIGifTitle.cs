/// <summary>
/// Sets the text shown by a title element.
/// </summary>
public class UIGifTitle : GameUIElement
{
    public TextUI textUI;

    public void SetText( string text)
    {
        textUI.Text = text;
    }
}
