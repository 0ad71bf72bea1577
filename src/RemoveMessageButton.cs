/// <summary>
/// Closes its message panel on activation, but only while the panel reports it is clickable.
/// </summary>
public class RemoveMessageButton : InteractableUIElement
{
    public override void Activate()
    {
        if (this.gui.IsClickable())
        {
            this.gui.CloseMessage(false);
        }
    }

    public MessagePanel gui;
}
