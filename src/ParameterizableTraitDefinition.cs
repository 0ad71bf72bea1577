/*
 * Defines a trait whose every use carries an int parameter array, and reads that array back.
 * MakeParameters writes the array, and Level, TargetDefRef, ConditionDefRef and RelatedLabelDef
 * read it, falling back to defaults when it is null or too short. The naming, localisation and
 * sprite overrides are built on those readers. Subclasses opt into level scaling and actions by
 * overriding the virtual flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A trait whose instances carry parameters: [level, target type, target ID, condition type, condition ID, label ID]
public class ParameterizableTraitDefinition : TraitDefinition
{
    /// <summary>
    /// Each type slot is directly followed by its ID slot, and DefRef relies on that pairing.
    /// </summary>
    public const int PAR_LEVEL = 0, PAR_TARGET_TYPE = 1, PAR_TARGET_ID = 2, PAR_CONDITION_TYPE = 3, PAR_CONDITION_ID = 4, PAR_LABEL_ID = 5;

    [Header("Parameters")]
    public GameDefinitionType TargetDefType = GameDefinitionType.NONE;
    public GameDefinitionType ConditionDefType = GameDefinitionType.NONE;
    public LabelDefinition LabelDef;

    public virtual bool IsLeveled { get => false; }

    public int Level(int[] pars)
    {
        // A null or empty array counts as level 1.
        return pars != null && pars.Length > PAR_LEVEL ? pars[PAR_LEVEL] : 1;
    }

    public int ValueDyn(int[] pars)
    {
        // Only leveled traits scale: Value 3 at level 2 gives 6. Otherwise the level is ignored.
        return IsLeveled ? Value * Level(pars) : Value;
    }

    public GameDefRef TargetDefRef(int[] pars)
    {
        return DefRef(pars, PAR_TARGET_TYPE);
    }

    public GameDefRef ConditionDefRef(int[] pars)
    {
        return DefRef(pars, PAR_CONDITION_TYPE);
    }

    static GameDefRef DefRef(int[] pars, int typeIndex)
    {
        // The array must reach the ID slot after the type. For example, a 3-slot array has a
        // target (slots 1 and 2) but its condition reads as NONE with ID 0.
        if (pars == null || pars.Length <= typeIndex + 1) return new GameDefRef(GameDefinitionType.NONE, 0);
        return new GameDefRef(pars[typeIndex], pars[typeIndex + 1]);
    }

    public bool HasTargetDefRef(int[] pars)
    {
        var ged = TargetDefRef(pars).GED;
        return ged != null && !ged.IsUndefined;
    }

    public bool HasConditionDefRef(int[] pars)
    {
        var ged = ConditionDefRef(pars).GED;
        return ged != null && !ged.IsUndefined;
    }

    public LabelDefinition RelatedLabelDef(int[] pars)
    {
        // A label ID of 0 means none was given, so the label set on the definition is used
        // instead.
        if (pars != null && pars.Length > PAR_LABEL_ID && pars[PAR_LABEL_ID] != 0)
            return DefinitionsHelper.GetDefinitionByID(GameDefinitionType.LabelDefinition, pars[PAR_LABEL_ID]) as LabelDefinition;
        return LabelDef;
    }

    public static int[] MakeParameters(int level, GameElementDefinition target, GameElementDefinition condition, LabelDefinition label)
    {
        var pars = new List<int> { level };
        // A null target or condition is written as type 0 and ID 0.
        pars.Add(target == null ? 0 : (int)target.DefType);
        pars.Add(target == null ? 0 : target.ID);
        pars.Add(condition == null ? 0 : (int)condition.DefType);
        pars.Add(condition == null ? 0 : condition.ID);
        // The label slot is appended only when a label is given, so arrays are 5 or 6 long.
        if (label != null) pars.Add(label.ID);
        return pars.ToArray();
    }

    // Picks at random one definition of the given type for a trait's target or condition; none when the trait takes none
    public static void DefineParameterizableTraitTarget(ParameterizableTraitDefinition trait, GameDefinitionType defType, out GameElementDefinition def)
    {
        def = null;
        // def also stays null when the type has no definitions at all.
        if (trait == null || defType == GameDefinitionType.NONE) return;
        var options = DefinitionsHelper.GetAllGameDefinitions(defType);
        if (ListUtilities.HasElements(options))
            def = RandomUtilities.ChooseOne(options, true);
    }

    protected override string TargetName(int[] pars)
    {
        var ged = TargetDefRef(pars).GED;
        // A defined target names itself; otherwise the label is used, and failing that, an empty
        // string.
        if (ged != null && !ged.IsUndefined) return ged.GetPrettyName();
        var label = RelatedLabelDef(pars);
        return label != null ? label.GetPrettyName() : "";
    }

    public override string[] GetCustomLocParameters(int[] pars)
    {
        var cond = ConditionDefRef(pars).GED;
        // Localisation receives the level first, then the condition's name or an empty string.
        return new string[] { Level(pars).ToString(), cond != null && !cond.IsUndefined ? cond.GetPrettyName() : "" };
    }

    public override Sprite Sprite1(int[] pars)
    {
        var ged = TargetDefRef(pars).GED;
        // The target's icon is used only when no explain sprite is set; otherwise the base sprite
        // is used.
        if (explainSprite == null && ged != null && !ged.IsUndefined) return ged.SpecificIcon;
        return base.Sprite1(pars);
    }

    #region Actions
    public virtual bool ShouldExecuteActions { get => false; }

    public virtual IEnumerator ExecuteActions(Pipo pip, ParameterizedTrait ptr)
    {
        yield break;
    }
    #endregion
}
