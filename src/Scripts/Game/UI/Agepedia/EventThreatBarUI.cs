using UnityEngine.UI;

// The threat bar of an event: one tick per threat level of a scale, the ticks within the event's levels lit.
public class EventThreatBarUI : GameUIElement
{
    public Image[] ticks;
    public PulseColor onColor = PulseColor.RED;
    public PulseColor offColor = PulseColor.GRAYED_OUT;

    public void SetDefinition(EventDefinition eDef)
    {
        int min = eDef.MinLevel;
        int max = eDef.ShowSingleLevel ? min : eDef.MaxLevel;
        for (int i = 0; i < ticks.Length; i++)
        {
            int level = i + 1;
            ticks[i].SetActive(level <= Config.MAX_SCALE_VALUE);
            bool lit = level >= min && level <= max;
            ticks[i].material = Game.I.materialHelper.GetUIMaterial(lit ? onColor : offColor);
        }
    }
}
