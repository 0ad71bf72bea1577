/*
 * Shows an event's duration as an icon with a value. Three public entry points pick the duration
 * kind and the turn numbers from a running event, one of its choices, or the bare definition, and
 * feed them to one private switch.
 */
using System;

public class EventDurationUI : ValuedIconUI
{
    public bool showRatio = true;

    public void SetDuration(EventLogic eLogic)
    {
        EventDefinition eventDefinition = eLogic.eventDefinition;
        this.SetDuration(eventDefinition.Duration, eLogic.GetRemainingTurns(), eventDefinition.LastingTurns);
    }

    public void SetDurationFromChoice(EventLogic eLogic, EventChoice eChoice)
    {
        // The duration kind and maximum come from the choice, while the remaining turns come from
        // the running event.
        this.SetDuration(eChoice.Duration, eLogic.GetRemainingTurns(), eChoice.LastingTurns);
    }

    public void SetNominalDuration(EventDefinition eDef)
    {
        // Nominal display uses the full length as both values, for example 3/3.
        this.SetDuration(eDef.Duration, eDef.LastingTurns, eDef.LastingTurns);
    }

    private void SetDuration(EventDuration duration, int remainingTurns, int maxTurns)
    {
        // The object is activated and its icon set before the switch, so kinds that hide it still
        // have their icon changed.
        base.gameObject.SetActive(true);
        base.SetIcon(SpritesHandler.Instance.GetIcon(duration, ""));
        switch (duration)
        {
            case EventDuration.Instant:
            case EventDuration.Season:
            case EventDuration.Flow:
            case EventDuration.InstantGood:
                base.gameObject.SetActive(false);
                return;
            case EventDuration.Temporary:
            case EventDuration.Weather:
            case EventDuration.WeatherShort:
                // With showRatio the value reads remaining over maximum, such as 2/5. Otherwise
                // only the remaining count is shown.
                if (this.showRatio)
                {
                    this.SetFactor(remainingTurns, maxTurns);
                    return;
                }
                this.SetNumber(remainingTurns);
                return;
            case EventDuration.Permanent:
                this.SetText("n");
                return;
            case EventDuration.Choice:
                return;
            default:
                // Unknown duration kinds throw rather than leaving the widget in its previous
                // state.
                throw new ArgumentOutOfRangeException("duration", duration, null);
        }
    }
}
