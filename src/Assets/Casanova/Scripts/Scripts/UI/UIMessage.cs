/// <summary>
/// Pairs a short message with its log entry, which starts null.
/// </summary>
public class UIMessage
{
    public ShortMessageGUI.Message message;
    public GameLogInstanceGUI instance;

    public UIMessage(ShortMessageGUI.Message message)
    {
        this.message = message;
    }
}
