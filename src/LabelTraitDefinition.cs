// The trait that marks a creature with a label (LabelDef)
public class LabelTraitDefinition : ParameterizableTraitDefinition
{
    public override TraitType TraitType => TraitType.Creature_Label;

    public override GameDefinitionType AssignedToType { get => GameDefinitionType.CreatureDefinition; }

    public override string EffectName => "label";

    /// <summary>
    /// Falls back to the base name when the parameters give no label.
    /// </summary>
    protected override string TargetName(int[] pars)
    {
        var label = RelatedLabelDef(pars);
        return label != null ? label.GetPrettyName() : base.TargetName(pars);
    }

    /// <summary>
    /// Uses the label's own pretty name, passing forceNoColor on; without a label the base name is
    /// used.
    /// </summary>
    public override string GetPrettyName(int[] pars, bool forceNoColor = false)
    {
        var label = RelatedLabelDef(pars);
        return label != null ? label.GetPrettyName(forceNoColor) : base.GetPrettyName(pars, forceNoColor);
    }
}
