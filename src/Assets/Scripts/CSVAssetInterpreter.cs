/*
 * Turns one parsed event-effect row, held in static fields such as eventEffectTarget,
 * eventEffectType, eventEffectSubtype, eventEffectStrength, eventEffectParam1, eventEffectParam2
 * and eventEffectBonus, into effect components on an event logic GameObject. CheckEventEffects
 * picks a component by target and then by type, and fills it from those strings through the
 * dictionary lookups, the Get* helpers and ParseTagAssignmentEffect. Each component it keeps goes
 * into the shared wantedEffects list. After the switch it sets effect timing and runs the bonus
 * check. It then compares wantedEffects with the components the object carried before any were
 * added, warning about the extras and optionally destroying them. The row fields must be set
 * before each call, and some branches rewrite eventEffectSubtype while they run.
 */
using EnumUtils = Cat.EnumUtils;
using System;
using System.Linq;
using UnityEngine;

public partial class CSVAssetInterpreter{
    /// <summary>
    /// Builds or updates the effect components for the current row on eventLogicInstanceGo.
    /// isCheckingChoiceBranch marks a call made for a branch object: it skips adding the
    /// PoseChoiceEventEffect and skips timing assignment. autoAddChoiceBranch makes a choice event
    /// create deny and allow branches, and the row's effect then goes onto the allow branch.
    /// wantedEffect and wantedEffect2 receive whatever FindOrAddEffect hands back, and only those,
    /// plus the components added to wantedEffects by hand, survive the leftover check at the end.
    /// </summary>
    static void CheckEventEffects(EventDefinition def, GameObject eventLogicInstanceGo, bool isCheckingChoiceBranch = false, bool autoAddChoiceBranch = false)
	{
        // wantedEffects is a static list shared across calls, so it is emptied first. Otherwise
        // components recorded for an earlier row would be exempt from this object's leftover
        // check.
        wantedEffects.Clear();
        // Snapshot of the components present before this call adds anything. The leftover check at
        // the end walks only this array, so components added during this call are never flagged.
        EventEffect[] effects = eventLogicInstanceGo.GetComponents<EventEffect>();
        EventEffect wantedEffect = null;
        EventEffect wantedEffect2 = null;
        // Handles "deftrait" style subtypes that may hold two traits joined by '&'. For "a & b" it
        // first sets eventEffectSubtype to "a" and parses it into wantedEffect, then sets it to
        // "b" and parses that into wantedEffect2. Without '&' only wantedEffect is filled and the
        // subtype is left untouched. The static field keeps the last half after the call.
        void AddDefinitionTraitEventEffects()
        {
            // Only the first two parts are used, so "a&b&c" never parses "c".
            string[] consTraits = eventEffectSubtype.Split('&');
            bool consLogic = false;
            if (consTraits.Length > 1)
            {
                consLogic = true;
                eventEffectSubtype = consTraits[0].Trim();
            }
            // ParseTagAssignmentEffect reads the static eventEffectSubtype, so the field has to be
            // overwritten before each parse instead of passing the halves as arguments.
            ParseTagAssignmentEffect(FindOrAddEffect<AddDefinitionTraitEventEffect>(out wantedEffect, eventLogicInstanceGo));
            if (consLogic)
            {
                eventEffectSubtype = consTraits[1].Trim();
                ParseTagAssignmentEffect(FindOrAddEffect<AddDefinitionTraitEventEffect>(out wantedEffect2, eventLogicInstanceGo));
            }
        }       
        // ok records whether some effect or handled case was produced. It also gates the target
        // switch below: once true, the switch is skipped.
        bool ok = false;
		// The general animation component is fetched or added on the object as passed in, before
		// any switch to a choice branch, so getTheElder is always set on the outer logic object.
		StartSequenceGeneralAnimation sgm = eventLogicInstanceGo.GetOrAddComponent<StartSequenceGeneralAnimation>();
        // getTheElder starts from whether the event is a choice. Each later check can only turn it
        // on: an End tag, a DilemmaEventEffect on the definition's logic prefab, or "getelder"
        // anywhere in the bonus string.
        bool isChoice = def != null && def.IsChoice();
        sgm.getTheElder = isChoice;
        if (def != null && def.HasTag(EventTag.End))
        {
            sgm.getTheElder = true;
        }
        if(def != null && def.EventLogicPrefab.GetComponent<DilemmaEventEffect>() != null)
        {
            sgm.getTheElder = true;
        }
        // This is a substring test on the raw bonus text, so a bonus such as "getelder-seatoo"
        // also matches.
        if(eventEffectBonus.Contains("getelder")) sgm.getTheElder = true;

        // On the top-level call for a choice event, the only effect is the pose-choice component.
        // ok becomes true, so the target switch below is skipped unless autoAddChoiceBranch resets
        // it.
        if (isChoice && !isCheckingChoiceBranch)
        {
            FindOrAddEffect<PoseChoiceEventEffect>(out wantedEffect, eventLogicInstanceGo);
    		ok = true;
            // The child named MainAnim becomes the animation's minis object. Its absence only
            // produces a warning, and minisGo is left as it was.
            Transform mga = eventLogicInstanceGo.transform.Find("MainAnim");
            if (mga != null)
            {
                sgm.minisGo = mga.gameObject;
            }
            else
            {
                Cat.Debug.LogWarning("No MainAnim found in event logic " + def.name);
            }   
        }

        // Adds a neutral "deny" branch and a positive "allow" branch. From here on
        // eventLogicInstanceGo points at the allow branch, so the row's effect is built there
        // rather than on the choice object. ok is reset so the switch runs, and the snapshot is
        // retaken so the leftover check inspects the branch.
        if(isChoice && autoAddChoiceBranch)
        {
            AddChoiceBranch(eventLogicInstanceGo, "", false, 1, EventOutcome.Neutral, "deny", EventDuration.Instant, false, "deny");
            GameObject goYes = AddChoiceBranch(eventLogicInstanceGo, "", true, 1, EventOutcome.Positive, "allow", EventDuration.Instant, false, "allow");
            eventLogicInstanceGo = goYes;
            ok = false;
            effects = eventLogicInstanceGo.GetComponents<EventEffect>();
        }

        // Runs for every row, before and independent of the type-specific effect chosen below.
        CheckScaleChangeEffects(def, eventLogicInstanceGo);

        // ff is set only for the "custom" type. It is the flag that decides whether the leftover
        // check and the missing-effect error run at all.
        bool ff = false;

        //HERE go all types of eventEffect
        if (eventEffectType == "custom")
        {
            // Custom rows add no component here and skip the whole leftover and error block, so
            // any hand-placed effects on the object are left alone.
            ff = true;
        }
        else if (!ok)
        {
            // Dispatch on the target column, then on the type column inside each target. A target
            // or type with no matching case adds nothing, and wantedEffect stays null.
            switch (eventEffectTarget)
            {
                case "def":
                    {
                        // The "def" target only understands "addexchange". Every other type falls
                        // through with no effect.
                        if (!(eventEffectType == "addexchange"))
                            break;
                        AddExchangeEventEffect eff = FindOrAddEffect<AddExchangeEventEffect>(out wantedEffect, eventLogicInstanceGo);
                        ParseTagAssignmentEffect(eff);
                        // The selector is built from the two params, and then FixSelector is
                        // applied after the tag assignment.
                        ParseDefSelector(eff.Selector, eventEffectParam1, eventEffectParam2);
                        eff.FixSelector();
                        break;
                    }
                case "creature":
                    {
                        switch (eventEffectType)
                        {
                            case "ss":
                                {
                                    SpecialStateCreatureEffect eff = FindOrAddEffect<SpecialStateCreatureEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The chance ends up as the parsed strength, or 1 when the
                                    // strength column is empty. The same pattern recurs in the
                                    // other special-state branches.
                                    eff.ChancePerTarget = 1f;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;
                                    // Creature special states are looked up as "css_" plus the raw
                                    // subtype. SafeGet's result is stored as is.
                                    eff.cssDefinition = creature_ss_dict.SafeGet<string, CreatureSpecialStateDefinition>("css_" + eventEffectSubtype);
                                    break;
                                }
                            case "ssminus":
                                {
                                    SpecialStateCreatureEffect eff = FindOrAddEffect<SpecialStateCreatureEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.ChancePerTarget = 1f;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;
                                    eff.cssDefinition = creature_ss_dict.SafeGet<string, CreatureSpecialStateDefinition>("css_" + eventEffectSubtype);
                                    // Minus and plus modes share the set-up of "ss" and differ
                                    // only in mode. Turns are overwritten only when param1 is
                                    // present; otherwise the component keeps its current value.
                                    eff.mode = SpecialStateCreatureEffect.Mode.Minus;
                                    if (StringExtensions.Exists(eventEffectParam1)) eff.turns = ParseInt(eventEffectParam1);
                                    break;
                                }
                            case "ssplus":
                                {
                                    SpecialStateCreatureEffect eff = FindOrAddEffect<SpecialStateCreatureEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.ChancePerTarget = 1f;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;
                                    eff.cssDefinition = creature_ss_dict.SafeGet<string, CreatureSpecialStateDefinition>("css_" + eventEffectSubtype);
                                    eff.mode = SpecialStateCreatureEffect.Mode.Plus;
                                    if (StringExtensions.Exists(eventEffectParam1)) eff.turns = ParseInt(eventEffectParam1);
                                    break;
                                }
                            case "kill":
                                {	FindOrAddEffect<KillCreatureEffect>(out wantedEffect, eventLogicInstanceGo);
	                                break;
                                }                                
                            case "disappear":
                                {
                                    FindOrAddEffect<DisappearCreatureEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "resurrect":
                                {
                                    FindOrAddEffect<ResurrectPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "appear":
                                {
                                    AddNewlyCreatedCreaturesEffect eff = FindOrAddEffect<AddNewlyCreatedCreaturesEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The creature "appear" effect is configured not to use the
                                    // selected building.
                                    eff.useSelectedBuilding = false;
                                    break;
                                }
                            case "deftrait":
                                {
                                    // Creature trait rows reuse the shared '&' splitting helper
                                    // and get no Global flag, unlike the building branch.
                                    AddDefinitionTraitEventEffects();
                                    break;
                                }
                        }
                        break;
                    }
                case "building":
                    {
                        switch (eventEffectType)
                        {
                            case "damage":
                                {
                                    DamageBuildingEffect eff = FindOrAddEffect<DamageBuildingEffect>(out wantedEffect, eventLogicInstanceGo);

                                    // For building damage the chance comes from param2, not from
                                    // the strength column, which here holds the damage amount.
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectParam2) ? ParseFloat(eventEffectParam2) : 1f;

                                    eff.damage = ParseInt(eventEffectStrength);
                                    // area is reset to 0 first, so a reused component does not
                                    // keep a previous area.
                                    eff.area = 0;
                                    if (eventEffectParam1.StartsWith("area"))
                                    {
                                        // Only the final character of param1 is parsed as a digit:
                                        // "area2" gives 2. int.Parse throws if that character is
                                        // not a digit.
                                        eff.area = int.Parse(eventEffectParam1.Substring(eventEffectParam1.Length - 1, 1));
                                    }
                                    break;
                                }
                            case "damagecure":
                                {
                                    DamageCureBuildingEffect eff = FindOrAddEffect<DamageCureBuildingEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.damage = ParseInt(eventEffectStrength);

                                    break;
                                }
                            case "destroy":
                                {
                                    DestroyBuildingEffect eff = FindOrAddEffect<DestroyBuildingEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // param1 is matched exactly, so at most one of the three kill
                                    // flags is true. Any other value leaves all three false.
                                    eff.killWorkers = eventEffectParam1 == "kill_workers";
                                    eff.killDwellers = eventEffectParam1 == "kill_dwellers";
                                    eff.killEverybody = eventEffectParam1 == "kill_everybody";
                                    if(eff.killWorkers)
                                    {
                                        // Killing workers also restricts the building selector on
                                        // the same object to buildings that have a worker. This
                                        // assumes a BuildingEventSelector is present there.
                                        eff.GetComponent<BuildingEventSelector>().buildingSelectionFilters.onlyWithWorker = true;
                                    }
                                    break;
                                }
                            case "restrait":
                                {
                                    AddResourceTraitEventEffect eff = FindOrAddEffect<AddResourceTraitEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // Resource traits are keyed as subtype plus "_resourcetrait".
                                    // The filters are rebuilt from scratch and then filled from
                                    // param1.
                                    eff.trait = resource_trait_dict.SafeGet<string, ResourceTrait>(eventEffectSubtype + "_resourcetrait");
                                    eff.resFilters = new ResourceSelectionFilters();
                                    ParseResourceFilters(eff.resFilters, eventEffectParam1);
                                    break;
                                }
                            case "ss":
                                {
                                    SpecialStateBuildingEffect eff = FindOrAddEffect<SpecialStateBuildingEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.ChancePerTarget = 1f;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;
                                    // Building special states use the "bss_" prefix, in parallel
                                    // with the creature "css_" prefix.
                                    eff.bssDef = building_ss_dict.SafeGet<string, BuildingSpecialStateDefinition>("bss_" + eventEffectSubtype);
                                    break;
                                }
                            case "bsscure":
                                {
                                    CureBSSBuildingEffect eff = FindOrAddEffect<CureBSSBuildingEffect>(out wantedEffect, eventLogicInstanceGo);

                                    // A subtype of "any" (any case) cures by alignment, parsed
                                    // from param1. Any other subtype cures one named state.
                                    if(eventEffectSubtype.ToLower()=="any")
                                    {
                                        eff.anySS = EnumUtils.Parse<Alignment>(eventEffectParam1);
                                    }
                                    else
                                    {
                                        eff.anySS = Alignment.NONE;
                                    }

                                    // A named state is looked up only when the alignment is NONE.
                                    // If subtype is "any" but param1 parses to NONE, the lookup
                                    // key becomes "bss_any".
                                    eff.curedBSSDef = eff.anySS != Alignment.NONE? null: building_ss_dict.SafeGet<string, BuildingSpecialStateDefinition>("bss_" + eventEffectSubtype);
                                    break;
                                }
                            case "bonusturn":
                                {
                                    BonusTurnsBuildingEffect eff = FindOrAddEffect<BonusTurnsBuildingEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.turns = ParseInt(eventEffectStrength);
                                    break;
                                }
                            case "trait":
                                {
                                    AddBuildingTraitEventEffect eff = FindOrAddEffect<AddBuildingTraitEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // Clears the static generatingPipTraits flag before parsing.
                                    // Within this method only the building trait branch touches
                                    // it.
                                    generatingPipTraits = false;
                                    ParseTagAssignmentEffect(eff);
                                    break;
                                }
                            case "traitlvl":
                                {
                                    LevelUpTraitBuildingEventEffect eff = FindOrAddEffect<LevelUpTraitBuildingEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // A present subtype limits level-ups to that single trait. An
                                    // absent one yields an empty allowed list.
                                    if (StringExtensions.Exists(eventEffectSubtype))
                                    {
                                        eff.allowedTraits = new TraitDefinition[] { traits_dict.SafeGet<string, TraitDefinition>(eventEffectSubtype) };
                                    }
                                    else eff.allowedTraits = new TraitDefinition[] { };
                                    break;
                                }
                            case "deftrait":
                            case "globaltrait":
                                {
                                    AddDefinitionTraitEventEffects();
                                    // Both halves of an '&' pair get the same Global value, true
                                    // only for "globaltrait". The casts rely on the helper having
                                    // produced AddDefinitionTraitEventEffect components.
                                    if(wantedEffect != null) (wantedEffect as AddDefinitionTraitEventEffect).Global = eventEffectType == "globaltrait";
                                    if(wantedEffect2 != null) (wantedEffect2 as AddDefinitionTraitEventEffect).Global = eventEffectType == "globaltrait";
                                    break;
                                }
                        }
                        break;
                    }
                // "pip" and "pipchild" share identical handling in this method.
                case "pip":
                case "pipchild":
                    {
                        switch (eventEffectType)
                        {
                            case "kill":
                                {
                                    KillPipoEffect eff = FindOrAddEffect<KillPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The raw subtype text is passed on as the special death key,
                                    // with no lookup.
                                    eff.specialDeath = eventEffectSubtype;
                                    break;
                                }
                            case "resurrect":
                                {
                                    FindOrAddEffect<ResurrectPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "ss":
                                {
                                    SpecialStatePipoEffect eff = FindOrAddEffect<SpecialStatePipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.copyFromOther = false;
                                    // "copy" makes the effect take its state from another target,
                                    // and cssDef is not assigned on that path. Any other subtype
                                    // is looked up with the "css_" prefix.
                                    if (eventEffectSubtype == "copy") eff.copyFromOther = true;
                                    else eff.cssDef = creature_ss_dict.SafeGet<string, CreatureSpecialStateDefinition>("css_" + eventEffectSubtype);

                                    eff.ChancePerTarget = 1f;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;

                                    // Appends a diagnostic record of the state definition, the
                                    // event name and the main condition's min:max range to the
                                    // static CHECK_cssThreatRangesResult string. No separator is
                                    // added between records.
                                    CHECK_cssThreatRangesResult += $"CSSDEF {eff.cssDef} generated by {def.name} threat range {def.MainCondition.minValue}:{def.MainCondition.maxValue}";

                                    break;
                                }
                            case "ssminus":
                                {
                                    SpecialStatePipoEffect eff = FindOrAddEffect<SpecialStatePipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.ChancePerTarget = 1f;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;
                                    eff.cssDef = creature_ss_dict.SafeGet<string, CreatureSpecialStateDefinition>("css_" + eventEffectSubtype);
                                    eff.mode = SpecialStatePipoEffect.Mode.Minus;
                                    if (StringExtensions.Exists(eventEffectParam1)) eff.turns = ParseInt(eventEffectParam1);
                                    break;
                                }
                            case "ssplus":
                                {
                                    SpecialStatePipoEffect eff = FindOrAddEffect<SpecialStatePipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.ChancePerTarget = 1f;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;
                                    eff.cssDef = creature_ss_dict.SafeGet<string, CreatureSpecialStateDefinition>("css_" + eventEffectSubtype);
                                    eff.mode = SpecialStatePipoEffect.Mode.Plus;
                                    if (StringExtensions.Exists(eventEffectParam1)) eff.turns = ParseInt(eventEffectParam1);
                                    break;
                                }
                            case "csscure":
                                {
                                    CureCSSPipoEffect eff = FindOrAddEffect<CureCSSPipoEffect>(out wantedEffect, eventLogicInstanceGo);

                                    // Mirrors the building cure: "any" takes an alignment from
                                    // param1, otherwise one named creature state is looked up with
                                    // the "css_" prefix.
                                    if (eventEffectSubtype.ToLower() == "any")
                                    {
                                        eff.anySS = EnumUtils.Parse<Alignment>(eventEffectParam1);
                                    }
                                    else
                                    {
                                        eff.anySS = Alignment.NONE;
                                    }
                                    eff.curedCSSDef = eff.anySS != Alignment.NONE? null: creature_ss_dict.SafeGet<string, CreatureSpecialStateDefinition>("css_" + eventEffectSubtype);
                                    break;
                                }
                            case "morph":
                                {
                                    MorphPipoEffect eff = FindOrAddEffect<MorphPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The morph definition key comes from param1 with a "morph_"
                                    // prefix, not from the subtype.
                                    eff.morphDefinition = morph_dict.SafeGet<string, MorphDefinition>("morph_" + eventEffectParam1);
                                    break;
                                }
                            case "vip":
                                {
                                    SetVIPEffect eff = FindOrAddEffect<SetVIPEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // param1 picks the mode. "alignment_good" and "alignment_bad"
                                    // set an alignment with no specific VIP, "remove" sets
                                    // removeIt, and any other value is a VIP key for GetVip.
                                    // removeIt is reset first so a reused component only keeps it
                                    // on "remove".
                                    eff.removeIt = false;
                                    if (eventEffectParam1 == "alignment_good")
                                    {
                                        eff.vipDefinition = null;
                                        eff.alignment = Alignment.Good;
                                    }
                                    else if (eventEffectParam1 == "alignment_bad")
                                    {
                                        eff.vipDefinition = null;
                                        eff.alignment = Alignment.Bad;
                                    }
                                    else if (eventEffectParam1 == "remove")
                                    {
                                        eff.removeIt = true;
                                        eff.vipDefinition = null;
                                    }
                                    else eff.vipDefinition = GetVip(eventEffectParam1);
                                    // GetComponentInParent also searches this object itself. The
                                    // selector found there is restricted to non-children for every
                                    // VIP mode.
                                    PipoEventSelector selector = eventLogicInstanceGo.GetComponentInParent<PipoEventSelector>();
                                    selector.pipSelectionFilters.noChildren = true;
                                    break;
                                }
                            case "class":
                                {
                                    SetClassPipoEffect eff = FindOrAddEffect<SetClassPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // An empty param1 or "manual" leaves the class as already set
                                    // on the component.
                                    if (!eventEffectParam1.IsNullOrEmpty() && eventEffectParam1 != "manual")
                                    {
                                        eff.classDefinition = GetClass(eventEffectParam1);
                                    }
                                    break;
                                }
                            case "job":
                                {
                                    SetJobPipoEffect eff = FindOrAddEffect<SetJobPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // Same rule for jobs. A real value also clears both the
                                    // definition and the copy flag first, then sets exactly one of
                                    // them: "copy" copies, anything else is a job key.
                                    if (!eventEffectParam1.IsNullOrEmpty() && eventEffectParam1 != "manual")
                                    {
                                        eff.jobDefinition = null;
                                        eff.copyFromOther = false;
                                        if (eventEffectParam1 == "copy") eff.copyFromOther = true;
                                        else eff.jobDefinition = GetJob(eventEffectParam1);
                                    }
                                    break;
                                }
                            case "jobuntrain":
                                {
                                    UnsetJobPipoEffect eff = FindOrAddEffect<UnsetJobPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "race":
                                {
                                    SetRaceEffect eff = FindOrAddEffect<SetRaceEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.raceDefinition = GetRace(eventEffectParam1);
                                    break;
                                }
                            case "appear":
                                {
                                    FindOrAddEffect<AddNewlyCreatedPipsEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "child":
                                {
                                    AddNewlyCreatedPipsEffect eff = FindOrAddEffect<AddNewlyCreatedPipsEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The "child" type reuses the pip-creation effect, with a
                                    // fresh spawn filtered to children.
                                    eff.spawnNewOne = true;
                                    eff.spawnFilters.isChild = true;
                                    break;
                                }
                            case "disappear":
                                {
                                    DisappearPipoEffect eff = FindOrAddEffect<DisappearPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "removetag":
                                {
                                    RemoveTagEffect eff = FindOrAddEffect<RemoveTagEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The tag is stored lowercased, and its link type is copied
                                    // from the label definition keyed "label_" plus the tag.
                                    eff.tag = eventEffectSubtype.ToLower();
                                    LabelDefinition labeldef = labels_dict.SafeGet<string, LabelDefinition>("label_" + eff.tag);
                                    eff.linkType = labeldef.TagLinkType;
                                    break;
                                }
                            case "nothing":
                                {
                                    NothingEventEffect eff = FindOrAddEffect<NothingEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The reason key is the lowercased subtype.
                                    eff.reasonKey = eventEffectSubtype.ToLower();
                                    break;
                                }
                            case "bonusturn":
                                {
                                    BonusTurnsPipoEffect eff = FindOrAddEffect<BonusTurnsPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.turns = ParseInt(eventEffectStrength);
                                    break;
                                }
                            case "trait":
                                {
                                    AddPipoTraitEventEffect eff = FindOrAddEffect<AddPipoTraitEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    ParseTagAssignmentEffect(eff);
                                    break;
                                }
                            case "traitlvl":
                                {
                                    LevelUpTraitPipEventEffect eff = FindOrAddEffect<LevelUpTraitPipEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    if (StringExtensions.Exists(eventEffectSubtype))
                                    {
                                        eff.allowedTraits = new TraitDefinition[] { traits_dict.SafeGet<string, TraitDefinition>(eventEffectSubtype) };
                                    }
                                    else eff.allowedTraits = new TraitDefinition[] { };
                                    break;
                                }
                            case "deftrait":
                                {
                                    AddDefinitionTraitEventEffects();
                                    break;
                                }
                            case "unlockbuilding":
                                {
                                    UnlockBuildingEventEffect eff = FindOrAddEffect<UnlockBuildingEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // Contains-based matching: "jolly-unk" contains "jolly", so it
                                    // sets both JollyBoon and JollyUnknownable, while "jolly"
                                    // alone sets only JollyBoon.
                                    eff.JollyBoon = eventEffectParam2.Contains("jolly");
                                    eff.JollyUnknownable = eventEffectParam2.Contains("jolly-unk");
                                    eff.buildingSelectionFilters = new BuildingSelectionFilters();
                                    // Building filters are rebuilt and then parsed from the
                                    // subtype and param1.
                                    ParseBuildingFilters(eff.buildingSelectionFilters, eventEffectSubtype, eventEffectParam1, false);
                                    break;
                                }
                        }
                        break;
                    }
                case "resourcebuilding":
                case "resource":
                    {
                        switch (eventEffectType)
                        {
                            case "transform":
                                {
                                    // "transform" is a dissipate plus a give. The subtype and
                                    // strength say what to remove; param1 and param2 say what to
                                    // add.
                                    DissipateResourcesAtPipoEffect eff = FindOrAddEffect<DissipateResourcesAtPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.resourceFilters = new ResourceSelectionFilters();
                                    ParseResourceFilters(eff.resourceFilters, eventEffectSubtype);
                                    ParseResValue(eff, eventEffectStrength);
                                    // The dissipate component is recorded here because the next
                                    // FindOrAddEffect overwrites wantedEffect. Without this line
                                    // it would be flagged as a leftover.
                                    wantedEffects.Add(eff);

                                    GiveResourcesAtPipoEventEffect effGive = FindOrAddEffect<GiveResourcesAtPipoEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    effGive.resourceFilters = new ResourceSelectionFilters();
                                    ParseResourceFilters(effGive.resourceFilters, eventEffectParam1);
                                    ParseResValue(effGive, eventEffectParam2);
                                    break;
                                }
                            case "appear":
                                {
                                    GiveResourcesAtPipoEventEffect eff = FindOrAddEffect<GiveResourcesAtPipoEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.resourceFilters = new ResourceSelectionFilters();
                                    ParseResourceFilters(eff.resourceFilters, eventEffectParam1);
                                    ParseResValue(eff, eventEffectParam2);
                                    // With the subtype "consuming", ignoreIfCannotConsume is set;
                                    // any other subtype clears it.
                                    eff.ignoreIfCannotConsume = eventEffectSubtype == "consuming";
                                    break;
                                }
                            case "dissipate":
                                {
                                    DissipateResourcesAtPipoEffect eff = FindOrAddEffect<DissipateResourcesAtPipoEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.resourceFilters = new ResourceSelectionFilters();
                                    // Unlike "transform", the plain dissipate reads its filter
                                    // from param1 and its amount from param2.
                                    ParseResourceFilters(eff.resourceFilters, eventEffectParam1);
                                    ParseResValue(eff, eventEffectParam2);
                                    break;
                                }
                            case "deftrait":
                                {
                                    AddDefinitionTraitEventEffects();
                                    break;
                                }
                        }
                        break;
                    }
                case "css":
                case "bss":
                    {
                        // Special-state targets only support definition traits here.
                        switch (eventEffectType)
                        {
                            case "deftrait":
                                {
                                    AddDefinitionTraitEventEffects();
                                    break;
                                }
                        }
                        break;
                    }
                case "terrain":
                    {
                        switch (eventEffectType)
                        {
                            // Adds no component, so wantedEffect stays null.
                            case "nothing":
                                {
                                    // nothing
                                    break;
                                }
                            case "shift":
                                {
                                    ShiftWorld_EventEffect eff = FindOrAddEffect<ShiftWorld_EventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The shift strength defaults to 1 when the strength column is
                                    // empty.
                                    eff.StrengthX = StringExtensions.Exists(eventEffectStrength) ? ParseInt(eventEffectStrength) : 1;
                                    break;
                                }
                            case "change":
                                {
                                    MorphTerrainEffect eff = FindOrAddEffect<MorphTerrainEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.getFromSelector = false;
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectStrength) ? ParseFloat(eventEffectStrength) : 1f;
                                    // "fromselector" makes the effect take its terrain from the
                                    // selector and stops before the terrain lookup and the bonus
                                    // parsing.
                                    if (eventEffectParam1 == "fromselector")
                                    {
                                        eff.getFromSelector = true;
                                        break;
                                    }
                                    eff.def = terrain_dict.SafeGet<string, TerrainDefinition>(eventEffectParam1);
                                    if (!String.IsNullOrEmpty(eventEffectBonus))
                                    {
                                        // The bonus is split on '-'. The token "seatoo" also
                                        // applies the change to sea, so "getelder-seatoo" both
                                        // sets getTheElder above and enables sea.
                                        string[] bonus_arr = eventEffectBonus.Split('-');
                                        if (bonus_arr.Length > 0 && bonus_arr.Contains("seatoo"))
                                        {
                                            eff.applyToSeaToo = true;
                                        }
                                    }
                                    break;
                                }
                            case "remove":
                                {
                                    RemoveTerrainEffect eff = FindOrAddEffect<RemoveTerrainEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // Both targets are cleared first. Only param1 "trait" (with
                                    // key param2 plus "_terraintrait") or "def" (with key param2)
                                    // sets one of them; any other param1 leaves both null.
                                    eff.trait = null;
                                    eff.def = null;
                                    if (eventEffectParam1 == "trait")
                                    {
                                        eff.trait = terrain_trait_dict.SafeGet<string, TerrainTrait>(eventEffectParam2 + "_terraintrait");
                                        break;
                                    }
                                    if (eventEffectParam1 == "def")
                                    {
                                        eff.def = terrain_dict.SafeGet<string, TerrainDefinition>(eventEffectParam2);
                                        break;
                                    }
                                    break;
                                }
                            case "damage":
                                {
                                    DamageTerrainEffect eff = FindOrAddEffect<DamageTerrainEffect>(out wantedEffect, eventLogicInstanceGo);

                                    // As with buildings, the chance comes from param2 and the
                                    // strength column is the damage amount.
                                    eff.ChancePerTarget = StringExtensions.Exists(eventEffectParam2) ? ParseFloat(eventEffectParam2) : 1f;

                                    eff.damage = ParseInt(eventEffectStrength);
                                    // Terrain area is either 2, when param1 is exactly "area", or
                                    // 0. The building branch instead parses a trailing digit.
                                    eff.area = eventEffectParam1 == "area" ? 2 : 0;
                                    break;
                                }
                            case "obstruct":
                                {
                                    UnbuildableTerrainEffect eff = FindOrAddEffect<UnbuildableTerrainEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "destroy":
                                {
                                    DamageTerrainEffect eff = FindOrAddEffect<DamageTerrainEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // "destroy" pairs a destroying damage effect with an
                                    // obstruction. The damage component is recorded now because
                                    // wantedEffect is then replaced by the obstruction component.
                                    wantedEffects.Add(eff);
                                    eff.destroy = true;
                                    UnbuildableTerrainEffect eff2 = FindOrAddEffect<UnbuildableTerrainEffect>(out wantedEffect, eventLogicInstanceGo);
                                    break;
                                }
                            case "build":
                                {
                                    BonusBuildingTerrainEffect eff = FindOrAddEffect<BonusBuildingTerrainEffect>(out wantedEffect, eventLogicInstanceGo);
                                    eff.buildingDefinition = null;
                                    eff.fromSupportedOnes = false;
                                    // "supported" lets the effect pick from supported buildings.
                                    // Any other subtype is a building key, and the other field is
                                    // cleared first.
                                    if (eventEffectSubtype == "supported") eff.fromSupportedOnes = true;
                                    else eff.buildingDefinition = building_dict.SafeGet<string, BuildingDefinition>(eventEffectSubtype);
                                    break;
                                }
                            case "refill":
                                {
                                    RefillBountyTerrainEffect eff = FindOrAddEffect<RefillBountyTerrainEffect>(out wantedEffect, eventLogicInstanceGo);                                    
                                    break;
                                }
                        }
                        break;
                    }
                case "scale":
                    {
                        switch (eventEffectType)
                        {
                            case "change":
                                {
                                    // A "temp" subtype adds a new RaiseScaleVoidEventEffect
                                    // directly rather than through FindOrAddEffect, so it is
                                    // neither tracked in wantedEffects nor assigned timing. The
                                    // leftover check exempts this component type.
                                    if (eventEffectSubtype != null && eventEffectSubtype == "temp")
                                    {
                                        RaiseScaleVoidEventEffect effect = eventLogicInstanceGo.AddComponent<RaiseScaleVoidEventEffect>();
                                        // The strength must be an integer string, since int.Parse
                                        // throws otherwise. Its converted value gives both the
                                        // amount and the negative flag: a conversion of -2 passes
                                        // -2 and true.
                                        int conversion = ConvertScaleEffect(int.Parse(eventEffectStrength));
                                        string converted = ParseScaleName(eventEffectParam1);
                                        bool negative = conversion < 0;
                                        effect.AddScale(scales_dict.SafeGet<string, ScaleDefinition>(converted), conversion, negative, true);
                                    }
                                    // ok is set even when the subtype is not "temp". A non-temp
                                    // scale change therefore raises no missing-effect error,
                                    // because scale changes are handled by
                                    // CheckScaleChangeEffects.
                                    ok = true;
                                    break;
                                }
                            case "switch":
                                {
                                    ChangeScaleDefEventEffect eff = FindOrAddEffect<ChangeScaleDefEventEffect>(out wantedEffect, eventLogicInstanceGo);
                                    // The subtype names the scale to enable and the strength
                                    // column the scale to disable. An empty value gives null.
                                    eff.scaleToEnable = eventEffectSubtype.IsNullOrEmpty() ? null : scales_dict.SafeGet<string, ScaleDefinition>(eventEffectSubtype);
                                    eff.scaleToDisable = eventEffectStrength.IsNullOrEmpty() ? null : scales_dict.SafeGet<string, ScaleDefinition>(eventEffectStrength);
                                    break;
                                }
                        }
                        break;
                    }
                case "nothing":
                    {
                        // The "nothing" target counts as handled and records a reason from the
                        // lowercased subtype.
                        ok = true;
                        NothingEventEffect eff = FindOrAddEffect<NothingEventEffect>(out wantedEffect, eventLogicInstanceGo);
                        eff.reasonKey = eventEffectSubtype.ToLower();
                        break;
                    }
            }
        }
        // Any component chosen by the switch marks the row as handled.
        ok = ok || (wantedEffect != null);
        if (wantedEffect != null)
        {
            wantedEffects.Add(wantedEffect);
            // Timing is assigned only for real definitions on the top-level pass. Branch passes
            // keep whatever timing their components already have.
            if (def != null && !isCheckingChoiceBranch)
            {    
                EventEffectTiming effcheck = CheckEventEffectTiming();
                wantedEffect.Timing = effcheck;
            }
        }
        // The second half of an '&' trait pair is tracked and timed the same way as the first.
        if(wantedEffect2 != null)
        {
            wantedEffects.Add(wantedEffect2);
            if(def != null && !isCheckingChoiceBranch)
            {
                EventEffectTiming effcheck = CheckEventEffectTiming();
                wantedEffect2.Timing = effcheck;
            }
        }
        // Bonus effects are processed after the main effect is recorded. They are added after the
        // snapshot, so the leftover check never sees them.
        CheckBonusEffects(def, eventLogicInstanceGo, isCheckingChoiceBranch);
        if (!ff) //wrong effect 
        {
            string TROUBLE;
            TROUBLE = "Found in " + eventLogicInstanceGo.name + " wrong effect:";
            bool PANIC = false;
            foreach (var eff in effects)
            {
                // Components from the entry snapshot are flagged when they are not data-driven,
                // not one of the two scale-raising types, and not wanted by this row. These are
                // effects from an earlier layout of the object that this row no longer asks for.
                if (!(eff is DataDrivenEventEffect) 
                    && !(eff is RaiseScaleVoidEventEffect) 
                    && !(eff is RaiseScaleGameElementEventEffect) 
                    && !wantedEffects.Contains(eff)
                   )
                {
                    TROUBLE += "\n" + eff.GetType().Name;
                    PANIC = true;
                    // Flagged components are destroyed immediately only when
                    // cleanupDestroyEventLogics is set. Otherwise they stay and are just listed in
                    // the warning.
                    if (cleanupDestroyEventLogics)
                        UnityEngine.Object.DestroyImmediate(eff);
                }
            }
            if (PANIC)
            {
                Cat.Debug.LogWarning(TROUBLE);
            }
            // Rows whose target is "na" are allowed to produce nothing. Any other unhandled
            // target/type pair is logged as an error.
            if ((!ok)&&(eventEffectTarget!="na"))
			{
                Cat.Debug.LogError("No event effect defined for: " + eventEffectTarget + "-" + eventEffectType);
			}
        }
    }

    /// <summary>
    /// Parses eventEffectSubtype as "name,targets,conditions" into a TagAssignment and assigns it
    /// to the effect. For example "x,a,b" looks up trait "x" and builds the first subset from "a"
    /// and the second from "b"; missing parts leave their subset null.
    /// </summary>
    static void ParseTagAssignmentEffect(ITagAssignmentEffect effect)
    {
        string[] splitParams = eventEffectSubtype.Split(',');
        string paramName = splitParams[0];
        string paramTargets = splitParams.Length > 1 ? splitParams[1] : String.Empty;
        string paramConditions = splitParams.Length > 2 ? splitParams[2] : String.Empty;

        ParameterizableTraitDefinition trait = null;
        // Lookup order is the bare name, then name plus "_slf", then name plus "_pip". The first
        // key present wins, and the cast throws if that entry is not a
        // ParameterizableTraitDefinition.
        if (traits_dict.ContainsKey(paramName))
        {
            trait = (ParameterizableTraitDefinition)traits_dict.SafeGet<string, TraitDefinition>(paramName);
        }
        else if (traits_dict.ContainsKey(paramName + "_slf"))
        {
            trait = (ParameterizableTraitDefinition)traits_dict.SafeGet<string, TraitDefinition>(paramName + "_slf");
        }
        else if (traits_dict.ContainsKey(paramName + "_pip"))
        {
            trait = (ParameterizableTraitDefinition)traits_dict.SafeGet<string, TraitDefinition>(paramName + "_pip");
        }
        // With no trait found, the error is logged and the effect is left without an assignment.
        if (trait == null)
        {
            UnityEngine.Debug.LogError("Could not find any trait called " + paramName);
            return;
        }

        // An empty strength gives level 1; otherwise the strength must parse as an integer.
        int level = eventEffectStrength == string.Empty ? 1 : ParseInt(eventEffectStrength);

        // Targets are parsed against the trait's target definition type, and conditions against
        // its condition definition type.
        GameElementDefinition[] subset = paramTargets != string.Empty ? ParseSubset(trait, trait.TargetDefType, paramTargets) : null;
        GameElementDefinition[] subset2 = paramConditions != string.Empty ? ParseSubset(trait, trait.ConditionDefType, paramConditions) : null;

        TagAssignment tag = new TagAssignment() { Trait = trait, Level = level, OptionsSubset = subset, OptionsSubset2 = subset2 };

        effect.Assign(tag);

        // Definition-trait effects also take a selector from param2, split on '_'. "x_y" calls
        // ParseDefSelector with "x" and "y", parts past the second are ignored, and FixSelector
        // runs even when fewer than two parts exist.
        if (effect is AddDefinitionTraitEventEffect)
        {
            var def_eff = (effect as AddDefinitionTraitEventEffect);
            string[] arr = eventEffectParam2.Split('_');
            if (arr.Length >= 2)
                ParseDefSelector(def_eff.Selector, arr[0], arr[1]);
            def_eff.FixSelector();
        }
    }
    static VipDefinition GetVip(string key)
    {
        // Keys are lowercased and prefixed, so "Foo" looks up "vip_foo". GetRace, GetClass and
        // GetJob follow the same rule with their own prefixes.
        key = "vip_" + key.ToLower();
        return vip_dict.SafeGet<string, VipDefinition>(key);
    }
    static RaceDefinition GetRace(string key)
    {
        key = "race_" + key.ToLower();
        return race_dict.SafeGet<string, RaceDefinition>(key);
    }
    static ClassDefinition GetClass(string key)
    {
        key = "class_" + key.ToLower();
        return class_dict.SafeGet<string, ClassDefinition>(key);
    }
    static JobDefinition GetJob(string key)
    {
        key = "job_" + key.ToLower();
        return job_dict.SafeGet<string, JobDefinition>(key);
    }
    static CreatureDefinition GetCreature(string key)
    {
        // "any" maps to null. Other keys are used as given, with no lowercasing or prefix.
        if (key == "any") return null;
        return creature_dict.SafeGet<string, CreatureDefinition>(key);
    }
}
