using UnityEngine;

// Counts the actions the village can still take this turn (its free workable pips) and shows them:
// the pips counters of the actions UI, and the popping sun of the next-turn button when none is left.
public class ActionsHandler
{
    private ActionsUI ui;
    private ActionsNextTurnAnimation nextTurnAnimation;
    private bool nextTurnAnimated;

    public int AvailableActions { get; private set; }

    public void Initialise(ActionsUI ui, ActionsNextTurnAnimation nextTurnAnimation)
    {
        this.ui = ui;
        this.nextTurnAnimation = nextTurnAnimation;
        AvailableActions = 0;
        nextTurnAnimated = false;
    }

    public int AvailableActionsOfClass(ClassDefinition classDefinition)
    {
        return Game.I.pipsHandler.NWorkableFreePipsOfClass(classDefinition);
    }

    public bool HasAvailableActions(ClassDefinition classDefinition)
    {
        return AvailableActionsOfClass(classDefinition) > 0;
    }

    public Transform GetGuiTransform()
    {
        return ui.GetGuiTransform();
    }

    // force: animate the next-turn button even if the count did not change
    public void UpdateCurrentAvailableActions(bool force = false)
    {
        PipsHandler pips = Game.I.pipsHandler;
        AvailableActions = pips.NWorkableFreePips;

        ui.SetTotal(pips.NAlivePips);
        ui.SetAvailable(AvailableActions);
        ui.SetBusy(pips.NWorkableBusyPips);
        ui.SetChildren(pips.NAliveChildrenPips);
        ui.SetWorkable(pips.NWorkablePips);
        ui.SetUnworkable(pips.NUnworkableAdultPips);
        ui.SetAllSSAffected(pips.NAffectedPips);
        ui.SetElder(Game.I.elder != null && Game.I.elder.IsWorkableAndFree());
        ui.RefreshCounts(force); // its lists' counts: the notables, professions, states...

        bool animate = AvailableActions == 0;
        if (force || animate != nextTurnAnimated)
        {
            nextTurnAnimated = animate;
            if (animate)
            {
                nextTurnAnimation.AnimationOn();
            }
            else
            {
                nextTurnAnimation.AnimationOff();
            }
        }
    }
}
