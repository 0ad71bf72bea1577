// Cures a creature special state, paying a resource (NCurable: creatures per turn)
public class CuresCreatures_BuildingTrait : BuildingTrait
{
    public CreatureSpecialStateDefinition specificCuredCSS;
    public ResourceType ResourceToCure;
    public int NCurable = 1;

    public override int Value => NCurable;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "cures";

    /// <summary>
    /// A target reference in the parameters picks the cured state, else specificCuredCSS is used; a
    /// reference to another kind of definition yields null.
    /// </summary>
    public CreatureSpecialStateDefinition CSS(int[] pars) => HasTargetDefRef(pars) ? TargetDefRef(pars).GED as CreatureSpecialStateDefinition : specificCuredCSS;
    /// <summary>
    /// The paid resource follows the same rule: a condition reference wins over ResourceToCure.
    /// </summary>
    public ResourceType Resource(int[] pars) => HasConditionDefRef(pars) ? ConditionDefRef(pars).GED as ResourceType : ResourceToCure;
    /// <summary>
    /// A null state never counts as curable.
    /// </summary>
    public override bool CanCure(CreatureSpecialStateDefinition cssDef, int[] pars) => cssDef != null && CSS(pars) == cssDef;
    protected override string TargetName(int[] pars) => CSS(pars) != null ? CSS(pars).GetPrettyName() : "";
    /// <summary>
    /// The second icon is the cured state's icon, falling back to the base one when no state
    /// resolves.
    /// </summary>
    public override UnityEngine.Sprite Sprite2(int[] pars) => CSS(pars) != null ? CSS(pars).Icon : base.Sprite2(pars);
}
