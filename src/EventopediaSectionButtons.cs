using System;
using UnityEngine;

// The section buttons of the agepedia (eventopedia): the kinds of definitions it lists, in their order, and which of
// them the player can see. A section whose mechanic ("Agepedia_<type>", "Agepedia_Trait_<trait type>") exists
// but is not unlocked yet is locked; one without such a mechanic is always open.
public class EventopediaSectionButtons : MonoBehaviour
{
    [Serializable]
    public class Section
    {
        public GameDefinitionType defType;
        public TraitType traitType;
        public GameObject buttonGO;
    }

    public static readonly GameDefinitionType[] SortedDefTypes =
    {
        GameDefinitionType.BuildingDefinition,
        GameDefinitionType.TerrainDefinition,
        GameDefinitionType.ResourceType,
        GameDefinitionType.CreatureDefinition,
        GameDefinitionType.JobDefinition,
        GameDefinitionType.ClassDefinition,
        GameDefinitionType.RaceDefinition,
        GameDefinitionType.ElderDefinition,
        GameDefinitionType.VIPDefinition,
        GameDefinitionType.MorphDefinition,
        GameDefinitionType.ActionDefinition,
        GameDefinitionType.ScaleDefinition,
        GameDefinitionType.EventDefinition,
        GameDefinitionType.BSSDefinition,
        GameDefinitionType.CSSDefinition,
        GameDefinitionType.LabelDefinition,
        GameDefinitionType.Trait,
    };

    public Section[] sections;

    public void OnOpenAgepedia()
    {
        foreach (var section in sections)
        {
            section.buttonGO.SetActive(CanSeeInAgepedia(section.defType, section.traitType, out _));
        }
    }

    public static bool CanSeeInAgepedia(GameElementDefinition def, out bool isLocked)
    {
        var traitType = def is TraitDefinition tDef ? tDef.TraitType : TraitType.NONE;
        return CanSeeInAgepedia(def.DefType, traitType, out isLocked);
    }

    public static bool CanSeeInAgepedia(GameDefinitionType defType, TraitType traitType, out bool isLocked)
    {
        isLocked = false;
        if (Array.IndexOf(SortedDefTypes, defType) < 0) return false;
        if (defType == GameDefinitionType.Trait && traitType == TraitType.NONE) return false;

        string mechanic = defType == GameDefinitionType.Trait ? "Agepedia_Trait_" + traitType : "Agepedia_" + defType;
        var mechanics = MechanicsHandler.I;
        isLocked = mechanics.HasMechanicNamed(mechanic) && !mechanics.HasUnlocked(mechanic);
        return !isLocked;
    }
}
