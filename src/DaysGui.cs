// The day counter of the interface: forwards the current day to the turn UIs under it.
public class DaysGui : GameUIElement
{
    public TurnUI[] turnUIs;

    public void Initialise()
    {
        if (turnUIs == null || turnUIs.Length == 0)
        {
            turnUIs = GetComponentsInChildren<TurnUI>(true);
        }
        SetDay(Game.CurrentDay);
    }

    public void SetDay(int absDay)
    {
        foreach (var turnUI in turnUIs)
        {
            turnUI.SetDay(absDay);
        }
    }
}
