/*
 * Serializable record of a prediction's state: its identifiers, timing counters, status flags,
 * chain link and depth, destiny flags, arrival figures, plus the choice path, target identifiers
 * and hit results. It holds only public fields and no logic.
 */
using System;

// What an EventPrediction saves (EventPredictionData writes it whole)
[Serializable]
public class PredictionSaveData : ISaveData
{
    public int UID;
    public int clID;
    public int eID;

    public PredictionType predType;
    public EventNature nature;
    public bool apocaliptic;

    public int turnsBeforeArrival;
    public int visionTurns;
    public int dayOfArrival;
    public int remainingTurns;

    public bool shown;
    public bool active;
    public bool passed;
    public bool completed;
    public bool fulfilled;

    public bool cannotChain;
    public int chainedFromUID;
    public int ChainDepth;

    public bool destiny;
    public bool DestinyDefined;

    public int ArrivalDanger;
    public int ArrivalStrength;
    public int StrengthMod;

    public string choicePath;
    public int[] targetUIDs;
    public HitResult[] HitResults;
}
