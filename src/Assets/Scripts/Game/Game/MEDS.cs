/*
 * Plain data holders: a per-game seen flag with its state, and serializable per-elder results.
 */
using System;


public class GED_State
{
	public bool seenThisGame = false;
	public GEDSeenState seenState = GEDSeenState.NONE;
}


[Serializable]
public class ElderStats
{
    public int elderDefID;
    public int difficulty;
    public int mastery;
    public int mode;
    public int nWon;
    public int nAttempts;
}
