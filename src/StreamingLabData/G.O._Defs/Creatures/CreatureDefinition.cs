/*
 * Holds the designer-set data for one creature kind: movement, shadow choice, flags, icons,
 * animator prefabs, voice, speech topics and links to its adult, child and wild variants. It also
 * answers a few derived questions about that data. DefaultTraits builds its array once from the
 * traits list and caches it. SetEncountered_Inner passes the encountered mark on to each of those
 * traits. MatchesAnimalSubtype treats a definition and its three linked variants as one family.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CreatureDefinition : GameElementDefinition
{
    /// <summary>ID of the WildPip creature: a terrain that spawns it brings a wild VIP pip instead</summary>
    public static int VIP_WILD_PIP_ID
    {
        // Searches the definitions by name on every read rather than caching, and yields -1 when
        // no definition named WildPip exists.
        get
        {
            CreatureDefinition def = DefinitionsHelper.GetDefinitionByName<CreatureDefinition>("WildPip");
            return def != null ? def.ID : -1;
        }
    }

    [Header("Movement")]
    public float moveSpeedMultiplier = 1f;
    public bool flying;
    public float flyHeight = 0.25f;
    public float idleChance = 0.2f;
    public float idleDuration = 1f;
    public float maxWanderInTile = 1f;

    [Header("Graphics")]
    public int shadeIndex = 1;

    public bool isPip;
    public bool isChild;
    public bool isAnimal;
    public bool isWild;

    public TerrainDefinition BaseTerrain;
    public bool inWater;
    public bool skeepsSleep;
    public bool standsOnPivots;

    [Header("Miscellaneous")]
    public bool worker;

    public ResourceType resourceDef;
    public ResourceType EatenFood;

    [Header("Traits")]
    public List<CreatureTrait> traits;

    [Header("UI")]
    public Sprite availableIcon;
    public Sprite childIcon;
    public Sprite busyIcon;
    public Sprite deadIcon;

    public GameObject ssAnimatorGo;
    public GameObject ssAnimatorGo_alternate;

    public Vector2 headOffset;
    public Vector2 toolOffset;

    [Header("SFX")]
    public string VoiceName;
    public AudioClip voiceSfx;
    public float voicePitch;

    [Header("Related")]
    public CreatureDefinition adultDefinition;
    public CreatureDefinition childDefinition;
    public CreatureDefinition wildDefinition;

    [Header("Speak")]
    public List<SpeakBalloonType> topics;


    private Ref<TraitDefinition[]> defaultTraitsArrayRef;


    public override bool EncounteredWhenUnlocked
    {
        get
        {
            return false;
        }
    }
    public override bool KnownWhenUnlocked
    {
        get
        {
            return false;
        }
    }


    public override GameDefinitionType DefType
    {
        get
        {
            return GameDefinitionType.CreatureDefinition;
        }
    }

    public bool isElder
    {
        get
        {
            // True only for the definition whose ID is 6.
            return ID == 6;
        }
    }

    public GameElementDefinition EatenFoodOrTrait
    {
        // Yields null when no food is set, the trait definition when the food resource is a trait
        // or class, and otherwise the food resource itself.
        get
        {
            if (EatenFood == null)
            {
                return null;
            }
            if (EatenFood.IsTraitOrClass)
            {
                return EatenFood.TraitDef;
            }
            return EatenFood;
        }
    }

    public override Sprite SpecificIcon
    {
        get
        {
            return availableIcon;
        }
    }

    protected override string TextSuffix
    {
        get
        {
            return "c_";
        }
    }

    protected override TraitDefinition[] DefaultTraits
    {
        // The array is built from traits on the first read and then reused, so later edits to the
        // traits list are not reflected.
        get
        {
            if (defaultTraitsArrayRef.isNull)
            {
                defaultTraitsArrayRef.Set(traits.Cast<TraitDefinition>().ToArray());
            }
            return defaultTraitsArrayRef.reference;
        }
    }

    protected override void SetEncountered_Inner()
    {
        // Marks each of this creature's traits as encountered, in list order.
        for (int i = 0; i < traits.Count; i++)
        {
            traits[i].SetEncountered();
        }
    }

    public bool IsWorker()
    {
        return worker;
    }

    /// <summary>
    /// True for this definition or any of its adult, child or wild links. A null argument also
    /// matches when any of those three links is unset.
    /// </summary>
    public bool MatchesAnimalSubtype(CreatureDefinition otherDef)
    {
        return otherDef == this || otherDef == childDefinition || otherDef == wildDefinition || otherDef == adultDefinition;
    }
}
