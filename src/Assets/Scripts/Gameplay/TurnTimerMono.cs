using System;
using UnityEngine;

// A TurnTimer on a GameObject that steps at the start of each new day and goes away once it has run its action.
public class TurnTimerMono : MonoBehaviour
{
	private TurnTimer timer;

	public int TurnsLeft => timer != null ? timer.remainingTurns : 0;

	public void Initialise(int turns, Action endAction) {
		timer = new TurnTimer(turns, endAction);
		Game.I.onStartNewDay += Step;
	}

	private void Step() {
		timer.Step();
		if (timer.remainingTurns == 0) {
			Destroy(this);
		}
	}

	private void OnDestroy() {
		if (Game.I != null) Game.I.onStartNewDay -= Step;
	}
}
