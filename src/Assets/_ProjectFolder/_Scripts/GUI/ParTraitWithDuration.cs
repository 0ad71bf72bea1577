using System;

// A parameterized trait and the turns it still lasts, as the duration icons show it
[Serializable]
public class ParTraitWithDuration
{
    public ParameterizedTrait trait;
    public int duration;

    public ParTraitWithDuration(ParameterizedTrait trait, int duration)
    {
        this.trait = trait;
        this.duration = duration;
    }
}
