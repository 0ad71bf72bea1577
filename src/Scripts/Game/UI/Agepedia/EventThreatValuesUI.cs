// The threat levels of an event as values: its single level, or the range from its lowest to its highest.
public class EventThreatValuesUI : GameUIElement
{
    public TextUI valuesUI;

    public void SetDefinition(EventDefinition eDef)
    {
        this.SetActive(eDef.ShowLevel);
        valuesUI.Text = eDef.ShowSingleLevel ? eDef.MinLevel.ToString() : $"{eDef.MinLevel}-{eDef.MaxLevel}";
    }
}
