using System;

// Counts turns down and runs its action on the turn it reaches zero.
public class TurnTimer
{
	public int remainingTurns;
	private Action endAction;

	public TurnTimer(int turns, Action endAction) {
		remainingTurns = turns;
		this.endAction = endAction;
	}

	public void Step() {
		if (remainingTurns <= 0) return;

		remainingTurns--;
		if (remainingTurns == 0) {
			endAction?.Invoke();
		}
	}
}
