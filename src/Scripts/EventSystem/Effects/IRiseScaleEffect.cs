// An effect that raises (or lowers) scales: RaiseScaleVoidEventEffect, RaiseScaleGameElementEventEffect
public interface IRiseScaleEffect
{
    ScaleDefinition ScaleDef { get; }
    ResourceType AffectedScaleGem { get; }
    void AddScale(ScaleDefinition scale, int value, bool isGood, bool isTemporary = false);
}
