/*
 * Configures an event prefab's scale-change effects and event selectors from row values held in
 * the class's static fields (scaleStr_1, eventEffectTarget, eventSelectCondition and others).
 * CheckScaleChangeEffects removes any scale-raising effect components, adds back one, and gives it
 * up to two scale changes. CheckEventSelectors clears the shared wantedSelectors list and sends
 * the effect target to a builder per target kind. Each builder gets or adds selector components,
 * parses filters into them, and appends any helper selectors it needs to wantedSelectors.
 * CheckEventSelectors then sets the target counts on the returned main selector and warns about,
 * or removes, selectors that were not wanted. Small string-to-value helpers map keys to scale
 * names, arrival choices and event classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cat;
using Debug = Cat.Debug;


public partial class CSVAssetInterpreter
{
    private static void CheckScaleChangeEffects(EventDefinition def, GameObject instanceGo)
    {
        // Both kinds of scale effect are stripped first, so the instance starts from none and gets
        // at most one of them back below.
        foreach (var raise in instanceGo.GetComponents<RaiseScaleVoidEventEffect>().ToList())
        {
            UnityEngine.Object.DestroyImmediate(raise);
        }

        foreach (var raise in instanceGo.GetComponents<RaiseScaleGameElementEventEffect>().ToList())
        {
            UnityEngine.Object.DestroyImmediate(raise);
        }

        // Season events count as having a first change even when scaleStr_1 is empty.
        bool hasChange1 = scaleStr_1 != "" || def.IsSeason();
        bool hasChange2 = scaleStr_2 != "";

        IRiseScaleEffect scaleChange1Effect = null;
        if (hasChange1 || hasChange2 || def.IsSeason())
        {
            // For a scale/change effect the subtype decides the component: "pip" gets the
            // game-element effect, "world" or "temp" gets the void effect, and any other subtype
            // throws.
            if (eventEffectTarget == "scale" && eventEffectType == "change")
            {
                switch (eventEffectSubtype)
                {
                    case "pip":
                        scaleChange1Effect = instanceGo.AddComponent<RaiseScaleGameElementEventEffect>();
                        break;
                    case "world":
                    case "temp":
                    scaleChange1Effect = instanceGo.AddComponent<RaiseScaleVoidEventEffect>();
                        break;
                    default:
                        throw new Exception("No scale change event effect subtype " + eventEffectSubtype);
                }
            }
            else if ((def.isChoice ? 0 : ParseInt(eventSelectMinTargets)) == 0)
            {
                scaleChange1Effect = instanceGo.AddComponent<RaiseScaleVoidEventEffect>();
            }
            else
            {
                // With a nonzero minimum, pip, creature and building targets act on selected game
                // elements. Other targets (for example "terrain") fall back to the void effect.
                switch (eventEffectTarget)
                {
                    case "pip":
                    case "creature":
                    case "building":
                        scaleChange1Effect = instanceGo.AddComponent<RaiseScaleGameElementEventEffect>();
                        break;
                    default:
                        scaleChange1Effect = instanceGo.AddComponent<RaiseScaleVoidEventEffect>();
                        break;
                }

            }
        }
        if (hasChange1)
        {
            // Dissipation is decided from the raw value before conversion: lucky non-boon events
            // dissipate, and so do negative values such as -2, even on an unlucky event.
            bool dissipate = def.IsLucky() && !def.IsBoon;
            dissipate = dissipate || scalechange_value_1 < 0;
            scalechange_value_1 = ConvertScaleEffect(scalechange_value_1);
            scaleStr_1 = ParseScaleName(scaleStr_1);
            // The converted value is cast to int, so any fraction the conversion leaves is
            // dropped.
            scaleChange1Effect.AddScale(scales_dict.SafeGet(scaleStr_1), (int)scalechange_value_1, dissipate);
            (scaleChange1Effect as EventEffect).IsOptional = scaleBonus_1;
            // Only the first change sets effectSign. A converted value of 0 gives -1, because only
            // values above zero give 1.
            def.effectSign = scalechange_value_1 > 0 ? 1 : -1;
            if (scaleChange1Effect is RaiseScaleVoidEventEffect vef1)
            {
                // The Season flag exists only on the void effect and is set from the definition's
                // name prefix.
                vef1.Season = def.name.StartsWith("Season");
            }
        }
        if (hasChange2)
        {
            // Unlike the first change, boons are not excluded here, and the lucky test reads the
            // definition held by the instance's EventLogic rather than def.
            bool dissipate = instanceGo.GetComponent<EventLogic>().eventDefinition.IsLucky();
            dissipate = dissipate || scalechange_value_2 < 0;
            scalechange_value_2 = ConvertScaleEffect(scalechange_value_2);
            scaleStr_2 = ParseScaleName(scaleStr_2);
            // The second scale is added to the same component as the first, so one effect carries
            // both changes.
            scaleChange1Effect.AddScale(scales_dict.SafeGet(scaleStr_2), (int)scalechange_value_2, dissipate);
            (scaleChange1Effect as EventEffect).IsOptional = scaleBonus_2;
        }
    }

    private static void CheckEventSelectors(EventDefinition def, GameObject eventLogicInstance)
    {
        EventLogic el = eventLogicInstance.GetComponent<EventLogic>();

        // The list is cleared before any builder runs, because builders append helper selectors to
        // it. Entries left from a previous event would otherwise shield stale components from the
        // sweep at the end.
        wantedSelectors.Clear();
        // This array is taken before the builders add components. Only selectors that already
        // existed on entry are checked in the final sweep.
        var selectors = eventLogicInstance.GetComponents<EventSelector>();

        EventSelector selector = null;
        switch (eventEffectTarget)
        {
            case "creature":
                selector = CheckEventSelectorCreatures(def, el);
                break;
            case "resource":
            case "css":
            case "pip":
            case "pipchild":
                selector = CheckEventSelectorPips(def, el);
                break;
            case "resourcebuilding":
            case "bss":
            case "building":
                selector = CheckEventSelectorBuildings(def, el);
                break;
            case "terrain":
                selector = CheckEventSelectorTerrains(def, el);
                break;
            case "scale":
                selector = CheckEventSelectorScales(def, el);
                break;
            // For "def" targets, eventEffectParam1 picks the builder. Any value other than
            // building, race, class, job or vip leaves selector null, so no selector is wanted.
            case "def":
                switch (eventEffectParam1)
                {
                    case "building":
                        selector = CheckEventSelectorBuildings(def, el);
                        break;
                    case "race":
                    case "class":
                    case "job":
                    case "vip":
                        selector = CheckEventSelectorPips(def, el);
                        break;
                }
                break;
            case "nothing":
                break;
            default:
                Debug.LogWarning("Could not find selector for eventEffectTarget: " + eventEffectTarget);
                break;
        }

        // Helper selectors appended by the builders are marked non-main, so only the returned
        // selector is the main one.
        wantedSelectors.ForEach(x => x.isMain = false);

        if (selector != null)
        {
            selector.isMain = true;
            wantedSelectors.Add(selector);
            // Pip selectors need at least one target, so a parsed 0 becomes 1 for them.
            selector.minTargets = ParseInt(eventSelectMinTargets);

            if (selector is PipoEventSelector)
            {
                selector.minTargets = Mathf.Max(selector.minTargets, 1);
            }

            // eventConstraintMinTargets is a code: "t" requires one target with a threat-based
            // minimum, "x" requires one and blocks the threat override further down, and anything
            // else is parsed as the required count.
            bool canFoundNone = true;
            if (eventConstraintMinTargets == "t")
            {
                selector.requiredMinTargets = 1;
                selector.useThreatForMin = true;
            }
            else if (eventConstraintMinTargets == "x")
            {
                canFoundNone = false;
                selector.requiredMinTargets = 1;
                selector.useThreatForMin = false;
            }
            else
            {
                selector.requiredMinTargets = ParseInt(eventConstraintMinTargets);
                selector.useThreatForMin = false;
            }

            // Selectors that create new pips or creatures need nothing to exist first, so their
            // requirement is reset to 0 whatever the constraint code said.
            if (selector is NewPipoEventSelector || selector is NewCreatureEventSelector)
            {
                selector.requiredMinTargets = 0;
                selector.useThreatForMin = false;
            }

            // All count settings are reset before eventSelectNumber is parsed, so only one of them
            // ends up set.
            selector.select_n = 0;
            selector.select_percent = 0;
            selector.select_all = false;
            selector.threatBased = false;

            // eventSelectNumber formats: "t*25%" sets threatBased and keeps "25%" (the text after
            // '*'); "25%" gives select_percent 0.25; "99%" sets select_all instead of a percent;
            // "3" gives select_n 3. Any 't' in the string takes the threat path.
            string number = eventSelectNumber;
            if (number.Contains("t"))
            {
                selector.threatBased = true;
                number = number.Split('*')[1];
            }
            if (number.Contains("%"))
            {
                if (number == "99%")
                {
                    selector.select_all = true;
                }
                else
                {
                    selector.select_percent = int.Parse(number.Replace("%", "")) / 100f;
                }
            }
            else
            {
                selector.select_n = int.Parse(number);
            }

            // For percent-based or select-all pip, building and creature selectors, at least one
            // target is required with a threat-based minimum. This applies only when the prefab
            // has no scale-raising effect and the event is not weather, and "x" blocks it.
            if ((selector.IsPercentBased || selector.select_all) && !def.EventLogicPrefab.Effects.Any(x => x is IRiseScaleEffect) && (selector is PipoEventSelector || selector is BuildingEventSelector || selector is CreatureEventSelector) && !def.IsWeather())
            {
                if (canFoundNone)
                {
                    selector.requiredMinTargets = 1;
                    selector.useThreatForMin = true;
                }
            }
        }

        // Each selector present on entry that no builder asked for is reported. It is destroyed
        // only when cleanupDestroyEventLogics is set.
        foreach (var sel in selectors)
        {
            if (wantedSelectors.Contains(sel) == false)
            {
                Debug.LogWarning("Event " + eventLogicInstance.name + " has wrong event selector: " + sel.GetType().Name);
                if (cleanupDestroyEventLogics)
                    UnityEngine.Object.DestroyImmediate(sel);
            }
        }
    }

    private static EventSelector CheckEventSelectorCreatures(EventDefinition def, EventLogic eventLogic)
    {
        // Returns the main creature selector, or null for "close", "direction" and unknown
        // conditions. A null result leaves CheckEventSelectors with no main selector.
        CreatureEventSelector created = null;
        switch (eventSelectCondition)
        {
            case "new":
                NewCreatureEventSelector cs = eventLogic.GetOrAddComponent<NewCreatureEventSelector>();
                cs.creatureDefinition = GetCreature(eventSelectType);
                created = cs;
                break;
            case "rnd":
                RandomCreatureEventSelector rc = eventLogic.GetOrAddComponent<RandomCreatureEventSelector>();
                ParseCreatureFilters(rc.creatureSelectionFilters, eventSelectSubtype, eventSelectName);
                created = rc;
                break;
            // A random building selector picks the buildings, and the creature selector draws from
            // them. Both filter sets are parsed from the same subtype and name.
            case "in-building":
                SelectBuildingCreatureEventSelector sb = eventLogic.GetOrAddComponent<SelectBuildingCreatureEventSelector>();
                RandomBuildingEventSelector rb = eventLogic.GetOrAddComponent<RandomBuildingEventSelector>();
                wantedSelectors.Add(rb);
                ParseBuildingFilters(rb.buildingSelectionFilters, eventSelectSubtype, eventSelectName, true);
                ParseCreatureFilters(sb.creatureSelectionFilters, eventSelectSubtype, eventSelectName);
                created = sb;
                break;
            case "with-css":
                RandomCreatureEventSelector rcc = eventLogic.GetOrAddComponent<RandomCreatureEventSelector>();
                ParseCreatureFilters(rcc.creatureSelectionFilters, eventSelectSubtype, eventSelectName);
                ParseCreatureCSS(rcc.creatureSelectionFilters, eventSelectType, eventEffectSubtype);
                // A specific creature CSS ("css_" + eventSelectType) is required only when the
                // parsed filters set no alignment. Otherwise withCSS is cleared so the alignment
                // filter decides.
                rcc.creatureSelectionFilters.withCSS = rcc.creatureSelectionFilters.onlyWithAnySS == Alignment.NONE ? creature_ss_dict.SafeGet("css_" + eventSelectType) : null;
                created = rcc;
                break;
            case "close":
                break;
            case "direction":
                break;
            default:
                Debug.LogWarning("Could not find CreatureSelector " + eventSelectCondition);
                break;
        }

        return created;
    }

    private static EventSelector CheckEventSelectorScales(EventDefinition def, EventLogic eventLogic)
    {
        EventSelector created = null;
        // Only "change" effects get a selector here. A "world" subtype also returns null, because
        // a world-wide change needs no targets.
        if (eventEffectType != "change")
            return null;

        switch (eventEffectSubtype)
        {
            case "world":
                break;
            case "pip":
                RandomPipoEventSelector rp = eventLogic.GetOrAddComponent<RandomPipoEventSelector>();
                ParsePipFilters(rp.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                // The pip selector is narrowed by the CSS named in eventSelectType on top of the
                // usual pip filters.
                ParsePipCSS(rp.pipSelectionFilters, eventSelectType, eventSelectSubtype);
                created = rp;
                break;
            default:
                Debug.LogError("Unhandled subtype: " + eventEffectSubtype);
                break;
        }

        return created;
    }

    private static EventSelector CheckEventSelectorPips(EventDefinition def, EventLogic eventLogic)
    {
        // Returns the main pip selector. Helper building selectors are added to wantedSelectors,
        // and the shared settings at the end of the method apply to whichever selector was built.
        PipoEventSelector created = null;
        switch (eventSelectCondition)
        {
            case "new":
                NewPipoEventSelector np = eventLogic.GetOrAddComponent<NewPipoEventSelector>();
                ParsePipFilters(np.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                created = np;
                break;
            case "close":
                // "close" works only with a building reference: the closest matching building is
                // found first, then pips are chosen from it.
                if (eventSelectType == "building")
                {
                    SelectBuildingPipoEventSelector sp = eventLogic.GetOrAddComponent<SelectBuildingPipoEventSelector>();
                    ClosestToBuildingBuildingEventSelector cb = eventLogic.GetOrAddComponent<ClosestToBuildingBuildingEventSelector>();
                    wantedSelectors.Add(cb);
                    ParseBuildingFilters(cb.closestBuildingFilters, eventSelectSubtype, eventSelectName, true);
                    ParsePipFilters(sp.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    created = sp;
                }
                else
                {
                    Debug.LogWarning("Could not find eventSelectType " + eventSelectType);
                }
                break;
            case "vip":
            case "rnd":
                {
                    RandomPipoEventSelector rp = eventLogic.GetOrAddComponent<RandomPipoEventSelector>();
                    ParsePipFilters(rp.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    // "vip" and "rnd" build the same selector and differ from "rnd-chain" only in
                    // select_chained.
                    rp.select_chained = false;
                    created = rp;
                }
                break;
            case "rnd-chain":
                {
                    RandomPipoEventSelector rp = eventLogic.GetOrAddComponent<RandomPipoEventSelector>();
                    ParsePipFilters(rp.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    rp.select_chained = true;
                    created = rp;
                }
                break;
            case "in-building":
                {
                    SelectBuildingPipoEventSelector sp = eventLogic.GetOrAddComponent<SelectBuildingPipoEventSelector>();
                    RandomBuildingEventSelector rb = eventLogic.GetOrAddComponent<RandomBuildingEventSelector>();
                    wantedSelectors.Add(rb);
                    ParseBuildingFilters(rb.buildingSelectionFilters, eventSelectSubtype, eventSelectName, true);
                    ParsePipFilters(sp.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    created = sp;
                }
                break;
            case "worker-in":
                {
                    // Like "in-building", but the pips are chosen by working in the randomly
                    // selected building.
                    WorkingInBuildingPipoEventSelector sp = eventLogic.GetOrAddComponent<WorkingInBuildingPipoEventSelector>();
                    RandomBuildingEventSelector rb = eventLogic.GetOrAddComponent<RandomBuildingEventSelector>();
                    wantedSelectors.Add(rb);
                    ParseBuildingFilters(rb.buildingSelectionFilters, eventSelectSubtype, eventSelectName, true);
                    ParsePipFilters(sp.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    created = sp;
                }
                break;
            case "with-css":
                {
                    RandomPipoEventSelector rp = eventLogic.GetOrAddComponent<RandomPipoEventSelector>();
                    ParsePipFilters(rp.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    ParsePipCSS(rp.pipSelectionFilters, eventSelectType, eventSelectSubtype);
                    created = rp;
                }
                break;
            case "other":
                {
                    created = eventLogic.GetOrAddComponent<RandomPipoEventSelector>();
                    ParsePipFilters(created.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    // The inverted filter selects pips that do not match. The same filters feed
                    // the animation's other-pips set and a forced HasPipsEventConstraint, so the
                    // event needs matching pips to exist.
                    created.pipSelectionFilters.inverted = true;
                    StartSequenceGeneralAnimation seq = eventLogic.GetOrAddComponent<StartSequenceGeneralAnimation>();
                    ParsePipFilters(seq.otherPipsFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    HasPipsEventConstraint hasPipsConstraint = eventLogic.GetOrAddComponent<HasPipsEventConstraint>();
                    hasPipsConstraint.forcedConstraint = true;
                    ParsePipFilters(hasPipsConstraint.pipFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                }
                break;
            case "both":
                {
                    created = eventLogic.GetOrAddComponent<RandomPipoEventSelector>();
                    ParsePipFilters(created.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                    // eventSelectBonus must hold two '-'-separated parts, or names[1] throws. For
                    // "a-b", "a" is the subtype and "b" the name for the other pips used by the
                    // animation and the forced constraint.
                    string[] names = eventSelectBonus.Split('-');
                    StartSequenceGeneralAnimation seq = eventLogic.GetOrAddComponent<StartSequenceGeneralAnimation>();
                    ParsePipFilters(seq.otherPipsFilters, names[0], names[1], string.Empty, false);
                    HasPipsEventConstraint hasPipsConstraint = eventLogic.GetOrAddComponent<HasPipsEventConstraint>();
                    hasPipsConstraint.forcedConstraint = true;
                    ParsePipFilters(hasPipsConstraint.pipFilters, names[0], names[1], string.Empty, false);
                }
                break;
            case "rnd-first":
                {
                    RandomPipoEventSelector rp = eventLogic.GetOrAddComponent<RandomPipoEventSelector>();
                    // The selector is flagged to apply its filters only to the first target.
                    rp.filterOnlyFirst = true;
                    created = rp;
                    ParsePipFilters(created.pipSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus, false);
                }
                break;
            default:
                Debug.LogWarning("Could not find PipSelector " + eventSelectCondition);
                break;
        }

        if (created != null)
        {
            // A missing filter object is created, so the flags below always have somewhere to go.
            if (created.pipSelectionFilters == null)
            {
                created.pipSelectionFilters = new PipSelectionFilters();
            }

            // isChild is reset on every run from the target, so only "pipchild" rows set it.
            created.pipSelectionFilters.isChild = eventEffectTarget == "pipchild";


            // Any bonus containing "stuck" lets the selector target anybody. Because the test is a
            // substring match, it works next to other bonus text.
            if (eventSelectBonus.Contains("stuck"))
            {
                created.canTargetAnybody = true;
            }
        }

        return created;
    }

    private static EventSelector CheckEventSelectorBuildings(EventDefinition def, EventLogic eventLogic)
    {
        // Returns the main building selector, or null for unhandled conditions and for "close"
        // with a type other than building or terrain.
        BuildingEventSelector created = null;
        switch (eventSelectCondition)
        {
            case "direction":
                EdgeDirectionalBuildingEventSelector ds = eventLogic.GetOrAddComponent<EdgeDirectionalBuildingEventSelector>();
                // "any" and "we" pick a random lateral edge and "sn" a random vertical one. Any
                // other value is parsed as a Direction name for a fixed edge.
                switch (eventSelectType)
                {
                    case "any":
                    case "we":
                        ds.rndLateral = true;
                        break;
                    case "sn":
                        ds.rndVertical = true;
                        break;
                    default:
                        Direction parsed;
                        EnumUtils.TryParse(eventSelectType, out parsed);
                        ds.fromDirection = parsed;
                        break;
                }
                // A subtype of "n" makes the selector pick once per group.
                ds.selectForEachGroup = eventSelectSubtype == "n";
                created = ds;
                break;
            case "rnd":
                RandomBuildingEventSelector rb = eventLogic.GetOrAddComponent<RandomBuildingEventSelector>();
                ParseBuildingFilters(rb.buildingSelectionFilters, eventSelectSubtype, eventSelectName, true);
                created = rb;
                break;
            case "rnd-chain":
                RandomBuildingEventSelector rb2 = eventLogic.GetOrAddComponent<RandomBuildingEventSelector>();
                ParseBuildingFilters(rb2.buildingSelectionFilters, eventSelectSubtype, eventSelectName, true);
                rb2.select_chained = true;
                created = rb2;
                break;
            case "with-bss":
                RandomBuildingEventSelector rb3 = eventLogic.GetOrAddComponent<RandomBuildingEventSelector>();
                // Type "any" filters by the alignment named in the subtype and needs no specific
                // BSS. Any other type clears the alignment and requires the BSS keyed "bss_" +
                // type.
                if (eventSelectType.ToLower() == "any")
                {
                    rb3.buildingSelectionFilters.onlyWithAnySS = EnumUtils.Parse<Alignment>(eventSelectSubtype);
                }
                else
                {
                    rb3.buildingSelectionFilters.onlyWithAnySS = Alignment.NONE;
                }
                rb3.buildingSelectionFilters.onlyWithBSS = rb3.buildingSelectionFilters.onlyWithAnySS != Alignment.NONE ? null : building_ss_dict.SafeGet("bss_" + eventSelectType);
                rb3.select_chained = true;
                // "noprod" turns off the producing-only filter, so buildings that are not
                // producing can also be chosen.
                if (eventSelectBonus == "noprod")
                {
                    rb3.buildingSelectionFilters.onlyProducing = false;
                }
                created = rb3;
                break;
            case "close":
                switch (eventSelectType)
                {
                    case "building":
                        ClosestToBuildingBuildingEventSelector cb = eventLogic.GetOrAddComponent<ClosestToBuildingBuildingEventSelector>();

                        ParseBuildingFilters(cb.closestBuildingFilters, eventSelectSubtype, eventSelectName, true);
                        created = cb;
                        break;
                    case "terrain":
                        ClosestToTerrainBuildingEventSelector tr = eventLogic.GetOrAddComponent<ClosestToTerrainBuildingEventSelector>();
                        ParseTerrainFilters(tr.closestTerrainFilters, eventSelectSubtype, eventSelectName, eventSelectBonus);
                            created = tr;
                        break;
                }
                break;
            default:
                Debug.LogWarning("Could not find BuildingSelector " + eventSelectCondition);
                break;
        }

        return created;
    }

    private static void ParseGridFilters(GridSelectionFilters gridSelectionFilters, string selectType, string selectSubtype, string selectName, string selectBonus)
    {
        // The type name is matched ignoring case, and an unknown name makes Enum.Parse throw. The
        // outer requirements are cleared first, so a filter object reused from an earlier event
        // keeps none.
        gridSelectionFilters.gridSelectorType = (GridSelectorType)Enum.Parse(typeof(GridSelectorType), selectType, true);
        gridSelectionFilters.OuterTerrainRequired = null;
        gridSelectionFilters.OuterStructureRequired = null;

        var radius = 0;

        // Circle grids take their radius from selectName. Circle also falls into the final else,
        // so its subtype is still read there.
        if (gridSelectionFilters.gridSelectorType == GridSelectorType.circle)
        {
            radius = ParseInt(selectName);
            gridSelectionFilters.radius = radius;
        }

        if (gridSelectionFilters.gridSelectorType == GridSelectorType.direction)
        {
            gridSelectionFilters.sidePercentage = ParseFloat(selectName);
            gridSelectionFilters.reachPercentage = ParseFloat(selectBonus);
            // The outer terrain is required only if a terrain keyed subtype + "_outer" exists.
            // Otherwise it stays null.
            if (terrain_dict.ContainsKey(selectSubtype + "_outer"))
            {
                gridSelectionFilters.OuterTerrainRequired = terrain_dict.SafeGet(selectSubtype + "_outer");
            }
        }
        else if (gridSelectionFilters.gridSelectorType == GridSelectorType.structure)
        {
            gridSelectionFilters.sidePercentage = ParseFloat(selectName);
            gridSelectionFilters.reachPercentage = ParseFloat(selectBonus);
            // Same pattern as direction, but the structure key is "outstructure_" + subtype.
            if (outstructs_dict.ContainsKey("outstructure_" + selectSubtype))
            {
                gridSelectionFilters.OuterStructureRequired = outstructs_dict.SafeGet("outstructure_" + selectSubtype);
            }
        }
        else
        {
            switch (selectSubtype)
            {
                // With selectName "3", "top" gives start -4 and end -1, while "bot" gives start 0
                // and end 3. Neither is random. Unknown subtypes leave start and end as they were.
                case "top":
                    radius = ParseInt(selectName);
                    gridSelectionFilters.start = -1 - radius;
                    gridSelectionFilters.end = -1;
                    gridSelectionFilters.random = false;
                    break;
                case "bot":
                    radius = ParseInt(selectName);
                    gridSelectionFilters.start = 0;
                    gridSelectionFilters.end = radius;
                    gridSelectionFilters.random = false;
                    break;
                case "rnd":
                    // The random subtype sets only end, to 0, and leaves start unchanged.
                    gridSelectionFilters.end = 0;
                    gridSelectionFilters.random = true;
                    break;
            }
        }
    }

    private static EventSelector CheckEventSelectorTerrains(EventDefinition def, EventLogic eventLogic)
    {
        TerrainEventSelector created = null;
        switch (eventSelectCondition)
        {
            case "grid":
                GridTerrainEventSelector g = eventLogic.GetOrAddComponent<GridTerrainEventSelector>();
                // A fresh filter object is created here, so grid settings from an earlier run do
                // not carry over.
                g.gridSelectionFilters = new GridSelectionFilters();
                ParseGridFilters(g.gridSelectionFilters, eventSelectType, eventSelectSubtype, eventSelectName, eventSelectBonus);
                created = g;
                break;
            case "rnd":
            case "rnd-chain":
                RandomTerrainEventSelector rt = eventLogic.GetOrAddComponent<RandomTerrainEventSelector>();
                ParseTerrainFilters(rt.terrainSelectionFilters, eventSelectSubtype, eventSelectName, eventSelectBonus);
                // The "-chain" variants share a case with their plain forms and set select_chained
                // only from the condition text.
                rt.select_chained = eventSelectCondition.Contains("chain");
                created = rt;
                break;
            case "around-building":
                AroundBuildingTerrainEventSelector rb = eventLogic.GetOrAddComponent<AroundBuildingTerrainEventSelector>();
                ParseBuildingFilters(rb.focusBuildingSelectionFilters, eventSelectSubtype, eventSelectName, true);
                // The selection radius around the focus building comes from eventSelectBonus.
                rb.localRadius = ParseInt(eventSelectBonus);
                created = rb;
                break;
            case "adj":
            case "adj-chain":
                AdjacentToTerrainTerrainEventSelector adj = eventLogic.GetOrAddComponent<AdjacentToTerrainTerrainEventSelector>();
                adj.select_chained = eventSelectCondition.Contains("chain");
                // Subtype, name and bonus are '/'-separated in parallel. For "a/b", part 0 filters
                // the neighbouring terrain and part 1 filters the selected terrain. If the subtype
                // has two parts, the name and bonus must have two as well, or the indexing throws.
                string[] types = eventSelectSubtype.Split('/');
                string[] names = eventSelectName.Split('/');
                string[] bonuses = eventSelectBonus.Split('/');
                ParseTerrainFilters(adj.adjacentTerrainFilters, types[0], names[0], bonuses[0]);
                if (types.Length > 1)
                {
                    ParseTerrainFilters(adj.terrainSelectionFilters, types[1], names[1], bonuses[1]);
                }
                created = adj;
                break;
            default:
                Debug.LogWarning("Could not find TerrainSelector " + eventSelectCondition);
                break;
        }

        return created;
    }

    //Termos utilizados 

    private static string ParseScaleName(string key)
    {
        // Keys map to themselves except "season", which maps to "heat". An unknown key logs an
        // error and returns the empty string, which the caller still looks up.
        string value = "";
        switch (key)
        {
            case "cold":
                value = "cold";
                break;
            case "heat":
            case "season":
                value = "heat";
                break;
            case "nature":
                value = "nature";
                break;
            case "health":
                value = "health";
                break;
            case "serenity":
                value = "serenity";
                break;
            case "faith":
                value = "faith";
                break;
            case "warfare":
                value = "warfare";
                break;
            case "special":
                value = "special";
                break;
            case "any":
                value = "any";
                break;
            default:
                Debug.LogError("No Scale name corresponds to key " + key);
                break;
        }
        return value;
    }

    private static EventArrivalChoice StringToArrivalChoice(string value)
    {
        // The value is lowercased, so "Night" works. Unknown values quietly fall back to Any with
        // no log.
        value = value.ToLower();
        EventArrivalChoice choice = EventArrivalChoice.Any;
        switch (value)
        {
            case "day":
                choice = EventArrivalChoice.Day;
                break;
            case "any":
                choice = EventArrivalChoice.Any;
                break;
            case "night":
                choice = EventArrivalChoice.Night;
                break;
            case "min":
                choice = EventArrivalChoice.Minimum;
                break;
            case "max":
                choice = EventArrivalChoice.Maximum;
                break;
            case "work":
                choice = EventArrivalChoice.Work;
                break;
        }
        return choice;
    }

    public static EventClass StringToEventClass(Dictionary<string, EventClass> classes_dict, string key)
    {
        // Same key scheme as the scale names, including "season" resolving to the heat class.
        // There is no "special" case here, so that key logs an error and returns null. Keys are
        // not lowercased.
        EventClass value = null;
        switch (key)
        {
            case "cold":
                value = classes_dict.SafeGet("cold");
                break;
            case "heat":
            case "season":
                value = classes_dict.SafeGet("heat");
                break;
            case "nature":
                value = classes_dict.SafeGet("nature");
                break;
            case "health":
                value = classes_dict.SafeGet("health");
                break;
            case "serenity":
                value = classes_dict.SafeGet("serenity");
                break;
            case "faith":
                value = classes_dict.SafeGet("faith");
                break;
            case "warfare":
                value = classes_dict.SafeGet("warfare");
                break;
            case "any":
                value = classes_dict.SafeGet("any");
                break;
            default:
                Debug.LogError("No EventClass corresponds to key " + key);
                break;
        }
        return value;
    }
}
