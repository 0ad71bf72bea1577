/*
 * A serializable set of criteria that narrows a list of pips and describes itself for the UI.
 * MatchesFilter runs a chain of FilterBy checks that each return true to reject, and a pip passes
 * only if none of them rejects it. The inverted flag flips most of these checks. ApplyFilters
 * keeps the matching pips, except in plain tag-link mode, where it returns the first match
 * together with its link partner. GetPrettyName, Icon and SpecificDefinition report the first
 * criterion that is set, in a fixed priority order, while TestAddConstraints makes a preview pip
 * satisfy the criteria.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cat.Localization;

/// <summary>
/// Allows to specify criteria to alter a pipoList into another. Basically a collection of LINQ query with pretty printing and introspection features.
/// </summary>
[System.Serializable]
public class PipSelectionFilters
{
    [Header("Filters")]
    public JobDefinition jobDefinition;
    public MorphDefinition morphDefinition;
    public VipDefinition vipDefinition;
    public ClassDefinition classDefinition;
    public bool nonVipOnly;

    public RaceDefinition raceDefinition;
    public CreatureSpecialStateDefinition withCSS;
    public Alignment withAnyCSS;

    public bool isChild;
    public bool noChildren;
    public bool noProfession;

    public PipStateType pipState;
    public DeathType deathType;
    public TraitDefinition[] onlyWithTags;
    public LabelDefinition onlyWithTagLink;

    /// <summary>
    /// Minimum turnsElapsed that a tag link needs before it counts.
    /// </summary>
    public int onlyWithTagLinkTurns;

    /// <summary>
    /// Minimum daysInVillage a pip needs; 0 accepts any non-negative count.
    /// </summary>
    public int onlyIfInVillageForTurns;

    public bool getOnlyActorForTagLink;

    public bool getOnlyPassiveForTagLink;

    public bool getOnlyFirstForTagLink;

    public bool anyRace;
    public bool anyProfession;
    public bool anyClass;

    /// <summary>
    /// Flips the job, morph, race, VIP, class, special-state and tag checks. The state, child,
    /// tag-link and village-turn checks ignore it.
    /// </summary>
    public bool inverted;
    public bool plural;

    /// <summary>
    /// Any keeps living pips, Working keeps busy pips that have a working building, Free keeps free
    /// pips, Dead keeps pips dead by deathType, and Movable keeps pips whose movements are not
    /// blocked.
    /// </summary>
    public enum PipStateType
    {
        Any,
        Working,
        Free,
        Dead,
        Movable
    }

    /// <summary>
    /// Returns the name of the first criterion that is set, checked in this order: dead state, job,
    /// any profession, VIP, race, class, special state, first tag and tag link. Otherwise it
    /// returns the handyman text when revertToHandyman is set, or an empty string. Morph, child,
    /// alignment-only and village-turn criteria never appear in the name.
    /// </summary>
    public string GetPrettyName(bool forceNoColor = false, bool revertToHandyman = false)
    {
        if (pipState == PipStateType.Dead)
        {
            return LocalizationEngine.GetText("pip_filters_dead");
        }
        if (jobDefinition != null)
        {
            return jobDefinition.GetPrettyName(forceNoColor);
        }
        if (anyProfession)
        {
            return LocalizationEngine.GetText("pip_filters_any_job");
        }
        if (vipDefinition != null)
        {
            return vipDefinition.GetPrettyName(forceNoColor);
        }
        if (raceDefinition != null)
        {
            return raceDefinition.GetPrettyName(forceNoColor);
        }
        if (classDefinition != null)
        {
            return classDefinition.GetPrettyName(forceNoColor);
        }
        if (withCSS != null)
        {
            string prettyName = withCSS.GetPrettyName(forceNoColor);
            // In German the special-state name gets a colorized ending appended: "e" when plural,
            // "er" otherwise.
            if (OConfig.Instance.LanguageID == LanguageID.German)
            {
                if (plural)
                {
                    prettyName += ColorHelper.Colorize("e", GameDefinitionType.CSSDefinition);
                }
                else
                {
                    prettyName += ColorHelper.Colorize("er", GameDefinitionType.CSSDefinition);
                }
            }
            return prettyName;  
        }
        if (onlyWithTags.HasElements())
        {
            return onlyWithTags[0].GetPrettyName(forceNoColor);
        }
        if (onlyWithTagLink != null)
        {
            if (getOnlyActorForTagLink)
            {
                return onlyWithTagLink.GetActiveName();
            }
            else if (getOnlyPassiveForTagLink)
            {
                return onlyWithTagLink.GetPassiveName();
            }
            // With neither the actor flag nor the passive flag set, the passive name is used as
            // well.
            return this.onlyWithTagLink.GetPassiveName();
        }

        if (revertToHandyman) return LocalizationEngine.GetText("job_handyman");

        return string.Empty;
    }

    /// <summary>
    /// Follows the same priority as GetPrettyName, but anyProfession has no icon and is skipped, so
    /// it falls through to the later criteria.
    /// </summary>
    public Sprite Icon
    {
        get
        {
            if (pipState == PipStateType.Dead)
            {
                return SpritesHandler.Instance.pipDeadIcon;
            }
            if (jobDefinition != null)
            {
                return jobDefinition.SpecificIcon;
            }
            if (vipDefinition != null)
            {
                return vipDefinition.SpecificIcon;
            }
            if (raceDefinition != null)
            {
                return raceDefinition.SpecificIcon;
            }
            if (classDefinition != null)
            {
                return classDefinition.SpecificIcon;
            }
            if (withCSS != null)
            {
                return withCSS.SpecificIcon;
            }
            if (onlyWithTags.HasElements())
            {
                return onlyWithTags[0].SpecificIcon;
            }
            if (onlyWithTagLink != null)
            {
                return this.onlyWithTagLink.SpecificIcon;
            }
            return null;
        }
    }

    /// <summary>
    /// Unlike GetPrettyName and Icon, this ignores pipState, so a dead-state filter still reports
    /// its job or other definition.
    /// </summary>
    public GameElementDefinition SpecificDefinition
    {
        get
        {
            if (jobDefinition != null)
            {
                return jobDefinition;
            }
            if (vipDefinition != null)
            {
                return vipDefinition;
            }
            if (raceDefinition != null)
            {
                return raceDefinition;
            }
            if (classDefinition != null)
            {
                return classDefinition;
            }
            if (withCSS != null)
            {
                return withCSS;
            }
            if (onlyWithTags.HasElements())
            {
                return onlyWithTags[0];
            }
            if (onlyWithTagLink != null)
            {
                return this.onlyWithTagLink;
            }
            return null;
        }
    }

#region ApplyFiltersMethods

    public List<Pipo> ApplyFilters(List<Pipo> list, bool canTargetEverybody = false)
    {
        List<Pipo> newList = new List<Pipo>();

        // Plain tag-link mode stops at the first pip that matches and returns it followed by the
        // partner from its first qualifying link, so the result holds at most two pips. The
        // partner lookup relies on FilterByTagLink in MatchesFilter having already required a
        // matching link with a participating partner and enough turns.
        if (this.onlyWithTagLink != null && !this.getOnlyActorForTagLink && !this.getOnlyPassiveForTagLink)
        {
            // Need to find the link only on a single candidate

            for (var i = 0; i < list.Count; i++)
            {
                var p = list[i];
                if (this.MatchesFilter(p, canTargetEverybody))
                {
                    newList.Add(p);

                    var challenger = p.saveData.tagLinks.FirstOrDefault(x => x.labelId == onlyWithTagLink.ID && x.isTarget && x.Other != null && x.CanOtherParticipateInEvents && x.turnsElapsed >= this.onlyWithTagLinkTurns);
                    var challengerOther = challenger.Other;
                    newList.Add(challengerOther);
                    break;
                }
            }

            return newList;
        }

        for (var i = 0; i < list.Count; i++)
        {
            var p = list[i];

            if (this.MatchesFilter(p, canTargetEverybody))
            {
                newList.Add(p);
            }
        }

        return newList;
    }

    /// <summary>
    /// The checks run in a fixed order, and the first one that rejects ends the test. The
    /// participation check is skipped when targetEverybody is set. The special-state check runs
    /// only when withCSS or a non-Neutral withAnyCSS is set, and inverted flips that check here
    /// rather than inside FilterByCSS.
    /// </summary>
    public bool MatchesFilter(Pipo p, bool targetEverybody = false)
    {
        if (!targetEverybody)
        {
            if (!CheckCanParticipateInEvent(p))
            {
                return false;
            }
        }

        if (FilterByStateType(p))
        {
            return false;
        }

        if (FilterByJobDefinition(p))
        {
            return false;
        }

        if (FilterByMorphDefinition(p))
        {
            return false;
        }

        if (FilterByRaceDefinition(p))
        {
            return false;
        }
        if (FilterByVipDefinition(p))
        {
            return false;
        }
        if (FilterByClass(p))
        {
            return false;
        }

        if (this.withCSS != null || withAnyCSS != Alignment.Neutral)
        {
            if (inverted ? !FilterByCSS(p, targetEverybody) : FilterByCSS(p, targetEverybody))
            {
                return false;
            }
        }

        if (FilterByChild(p))
        {
            return false;
        }
        if (FilterByTag(p))
        {
            return false;
        }
        if (FilterByTagLink(p))
        {
            return false;
        }

        if (FilterByVillageTurns(p))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true to reject a pip that is not in the requested state, so Any rejects dead pips.
    /// </summary>
    bool FilterByStateType(Pipo p)
    {
        bool b = false;
        switch (pipState)
        {
            case PipStateType.Any:
                {
                    b = p.IsAlive;
                    break;
                }
            case PipStateType.Working:
                {
                    b = (!p.Free && p.HasWorkingBuilding());
                    break;
                }
            case PipStateType.Free:
                {
                    b = p.Free;
                    break;
                }
            case PipStateType.Dead:
                {
                    b = p.IsDead(deathType);
                    break;
                }
            case PipStateType.Movable:
                {
                    b = !p.AreMovementsBlocked();
                    break;
                }
        }

        return !b;
    }

    /// <summary>
    /// With no job criteria, nothing is rejected and inverted has no effect. Otherwise a pip is
    /// accepted when any one of the three job conditions holds. For example, anyProfession with
    /// inverted set rejects every professional pip.
    /// </summary>
    bool FilterByJobDefinition(Pipo p)
    {
        bool b = false;
        if (jobDefinition == null && !anyProfession && !noProfession)
        {
            b = true;
        }
        else
        {
            b = (anyProfession && p.IsProfessional) || (jobDefinition != null && p.jobDefinition == jobDefinition) || (noProfession && p.IsNotProfessional && !p.IsVip);

            if (inverted)
            {
                b = !b;
            }
        }

        return !b;
    }

    bool FilterByMorphDefinition(Pipo p)
    {
        if (this.morphDefinition == null)
        {
            return false;
        }

        bool b = p.MorphDefinition == this.morphDefinition;

        if (inverted)
        {
            b = !b;
        }

        return !b;
    }

    bool FilterByRaceDefinition(Pipo p)
    {
        if (this.raceDefinition == null)
        {
            return false;
        }

        bool b = p.RaceDefinition == this.raceDefinition;

        if (inverted)
        {
            b = !b;
        }

        return !b;
    }

    bool FilterByVipDefinition(Pipo p)
    {
        // nonVipOnly rejects VIPs before vipDefinition is looked at, and it does so even when
        // inverted is set.
        if (nonVipOnly && p.IsVip)
        {
            return true;
        }
        if (vipDefinition == null)
        {
            return false;
        }
        bool b = p.VipDefinition == this.vipDefinition;

        if (inverted)
        {
            b = !b;
        }

        return !b;
    }

    bool FilterByClass(Pipo p)
    {
        if (classDefinition.IsNull()) return false;
        // Without inverted, pips of any other class are rejected; with inverted, only pips of this
        // class are rejected.
        return inverted ? p.ClassDefinition == classDefinition : p.ClassDefinition != classDefinition;
    }

    /// <summary>
    /// Returns false for a pip with a state that bars events, unless that state is exactly withCSS,
    /// so a filter asking for that state can still find the pip.
    /// </summary>
    bool CheckCanParticipateInEvent(Pipo p)
    {
        foreach (var css in p.specialStates)
        {
            if (css.cssDef.cannotParticipateInEvents && css.cssDef != this.withCSS)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A non-Neutral withAnyCSS takes precedence over withCSS. The method returns true when the pip
    /// lacks the required state.
    /// </summary>
    bool FilterByCSS(Pipo p, bool targetEverybody = false)
    {
        if (withAnyCSS != Alignment.Neutral)
        {
            return p.HasAnySpecialState(withAnyCSS) == false;
        }
        else if (withCSS == null)
        {
            return false;
        }

        return p.HasSpecialState(withCSS) == false;
    }

    /// <summary>
    /// Setting both noChildren and isChild rejects every pip.
    /// </summary>
    bool FilterByChild(Pipo p)
    {
        if (this.noChildren)
        {
            if (p.IsChild)
            {
                return true;
            }
        }

        if (this.isChild)
        {
            if (!p.IsChild)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A pip needs at least one of the listed tags. An empty or missing list accepts every pip, and
    /// inverted is applied only when tags are listed.
    /// </summary>
    bool FilterByTag(Pipo p)
    {
        bool b = false;
        if (!onlyWithTags.HasElements())
        {
            b = true;
        }
        else
        {
            for (int i = 0; i < onlyWithTags.Length; i++)
            {
                TraitDefinition xd = onlyWithTags[i];
                if (p.HasTag(xd))
                {
                    b = true;
                    break;
                }
            }

            if (inverted)
            {
                b = !b;
            }
        }

        return !b;
    }

    /// <summary>
    /// Actor mode needs a link where the pip is the target, passive mode needs a link where it is
    /// not, and the default mode also needs the partner able to take part in events. Every mode
    /// needs turnsElapsed of at least onlyWithTagLinkTurns. Links without a label definition or a
    /// partner are logged and skipped.
    /// </summary>
    bool FilterByTagLink(Pipo p)
    {
        if (this.onlyWithTagLink == null)
        {
            return false;
        }

        bool b = false;

        for (int i = 0; i < p.saveData.tagLinks.Length; i++)
        {
            TagLink tl = p.saveData.tagLinks[i];

            if (tl.labelDef == null)
            {
                Debug.LogError("Null label def for a Tag Link");
                continue;
            }

            if (tl.Other == null)
            {
                Debug.LogError("Null Other for a Tag Link");
                continue;
            }

            if (getOnlyActorForTagLink)
            {
                if (tl.labelDef.ID == this.onlyWithTagLink.ID && tl.isTarget && tl.turnsElapsed >= this.onlyWithTagLinkTurns)
                {
                    b = true;
                    break;
                }
            }
            else if (getOnlyPassiveForTagLink)
            {
                if (tl.labelDef.ID == this.onlyWithTagLink.ID && !tl.isTarget && tl.turnsElapsed >= this.onlyWithTagLinkTurns)
                {
                    b = true;
                    break;
                }
            }
            else
            {
                if (tl.labelDef.ID == this.onlyWithTagLink.ID && tl.isTarget && tl.CanOtherParticipateInEvents && tl.turnsElapsed >= this.onlyWithTagLinkTurns)
                {
                    b = true;
                    break;
                }
            }
        }

        return !b;
    }

    /// <summary>
    /// Rejects pips whose daysInVillage is below onlyIfInVillageForTurns; inverted does not affect
    /// this check.
    /// </summary>
    bool FilterByVillageTurns(Pipo p)
    {
        return p.saveData.daysInVillage < this.onlyIfInVillageForTurns;
    }

#endregion

    public List<Pipo> GetAllFiltered(bool canTargetEverybody = false)
    {
        var pipsList = Game.I.pipsHandler.GetAllPips();

        // Filters every pip known to the pips handler.
        return ApplyFilters(pipsList, canTargetEverybody);
    }

    /// <summary>
    /// This adds some random stuff to a pip. This is useful for the event selector preview.
    /// </summary>
    public void TestAddConstraints(Pipo pip)
    {
        // Each criterion that is set is applied to the pip directly. When only an alignment is
        // given, a fixed state by that name is added instead: a burning state for Bad and a happy
        // state for Good.
        PipSelectionFilters def = this;
        if (def.jobDefinition != null)
            pip.SetJob(def.jobDefinition);
        if (def.vipDefinition != null)
            pip.SetVIP(def.vipDefinition);
        if (def.classDefinition != null)
            pip.SetClass(def.classDefinition);
        if (def.withCSS != null)
            pip.AddSpecialState(def.withCSS);
        else if (def.withAnyCSS == Alignment.Bad)
            pip.AddSpecialState("CSS_Burning");
        else if (def.withAnyCSS == Alignment.Good)
            pip.AddSpecialState("CSS_Happy");
        if (def.onlyWithTags.HasElements())
        {
            for (int i = 0; i < def.onlyWithTags.Length; i++)
            {
                TraitDefinition xd = def.onlyWithTags[i];

                // Label traits are added through their label's TagAssignment, with its level,
                // options chosen from each subset (null when a subset is absent) and the label
                // definition.
                if (xd is LabelTraitDefinition)
                {
                    var m = (xd as LabelTraitDefinition);
                    
                    var traitAssignment = m.LabelDef.TagAssignment;
                    var opt1 = traitAssignment.OptionsSubset?.ChooseOne(true);
                    var opt2 = traitAssignment.OptionsSubset2?.ChooseOne(true);
                    pip.AddTag((traitAssignment.Trait), traitAssignment.Level, opt1, opt2, m.LabelDef);
                }
                else{
                    pip.AddTag(xd);
                }
            }
        }
        // Spawns a partner pip and links the two both ways: the previewed pip holds the target
        // side and the partner holds the other side, pointing back. turnsElapsed 50 meets any
        // onlyWithTagLinkTurns up to 50.
        if (def.onlyWithTagLink != null)
        {
            // Need to spawn another pip that has the link

            var other = Game.I.pipsHandler.SpawnNewPip(true);

            var labelDefId = def.onlyWithTagLink.ID;

            var tl = new TagLink
            {
                labelId = labelDefId,
                otherDef = GameDefinitionType.PipDefinition,
                otherId = other.GetUID(),
                isTarget = true,
            };
            tl.turnsElapsed = 50;
            pip.AddTagLink(tl, true);

            tl = new TagLink
            {
                labelId = labelDefId,
                otherDef = GameDefinitionType.PipDefinition,
                otherId = pip.GetUID(),
                isTarget = false,
            };
            tl.turnsElapsed = 50;
            other.AddTagLink(tl, false);
        }
    }

}
