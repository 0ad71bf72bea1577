using System;

// What an event effect of a prediction hit: its value and how many targets.
[Serializable]
public class HitResult
{
    public int NValue;
    public int NTargetsHit;
}
