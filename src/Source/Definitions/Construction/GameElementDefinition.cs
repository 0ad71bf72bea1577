/*
 * Defines the abstract asset base for game content definitions, plus a serializable pair of a
 * definition and a count. Each definition carries its identity (an ID and a type-prefixed string
 * key), localized names, and unlock, encounter and examine state, which is read from and written
 * to the player profile and gated by config flags and expansions. Many derived values are computed
 * on first read and kept in Ref fields; ClearLocalization drops the name caches. Traits come from
 * two sources: defaults supplied by subclasses, and dynamic traits held in the save data's
 * GameDefsData. Those dynamic traits are cached here and merged into AllTraits by
 * RegenerateDynamicTraits. InitTraits must run before AddDynamicTrait or RemoveDynamicTrait, since
 * both use AllTraits.r directly.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Cat.Localization;

/// <summary>
/// Serializable so a definition and a count can be set together in the Unity inspector.
/// </summary>
[Serializable]
public class GameElementDefinitionPair
{
    public GameElementDefinition def;
    public int number;
}

/// <summary>
/// Subclasses supply DefType and may override DefaultTraits and the hooks SetUnlocked_Internal,
/// SetEncountered_Inner, InitDynamicData and InitialiseData.
/// </summary>
public abstract class GameElementDefinition : ScriptableObject, IGEDFeedback
{
    /// <summary>
    /// Filled on first read of GameDefRef with a GameDefRef built from this asset, and reused
    /// afterwards.
    /// </summary>
    private Ref<GameDefRef> _gameDefRef;
    public GameDefRef GameDefRef
    {
        get
        {
            if (_gameDefRef.isNull == true)
            {
                _gameDefRef.Set(new GameDefRef(this));
            }

            return _gameDefRef.reference;
        }
    }

    public string SaveKey
    {
        get
        {
            return GameDefRef.SaveKey;
        }
    }
    

    /// <summary>
    /// Plain cast of this instance, so callers expecting a GDef accessor, such as Colorize, can
    /// pass the definition itself.
    /// </summary>
    public GameElementDefinition GDef { get { return (GameElementDefinition)this; } }

    public abstract GameDefinitionType DefType { get; }

    /// <summary>
    /// Combined with DefType to form the unique entity key; ID 0 with DefType EventDefinition marks
    /// the undefined definition.
    /// </summary>
    public int ID;

    public string UNIQUE_ENTITY_ID { get => ToUEID(DefType, ID); }
    /// <summary>
    /// Inverse of ToUEID_STATIC: splits on the underscore and parses the second part, so "3_12"
    /// yields 12. A string without an underscore throws, because index 1 does not exist.
    /// </summary>
    public static int IdFromUEID(string ueid) => int.Parse(ueid.Split('_', StringSplitOptions.None)[1]);
    public static int IdFromUEID(UEID ueid) => ueid.ID;

    /// <summary>
    /// NonSerialized, so Unity does not save it and the cache starts empty on each loaded instance.
    /// </summary>
    [NonSerialized] private Ref<string> cachedUEID;
    /// <summary>
    /// The string built on the first call is kept and returned by every later call on this
    /// instance; the arguments only matter while the cache is empty.
    /// </summary>
    public string ToUEID(GameDefinitionType defType, int id)
    {
        if (cachedUEID.isNull)
        {
            cachedUEID.Set(ToUEID_STATIC(defType, id));
        }

        return cachedUEID.reference;
    }

    [NonSerialized] private Ref<UEID> cachedFastUEID;
    /// <summary>
    /// Same first-call caching as ToUEID, but it stores a UEID struct and formats it with ToString
    /// on every call.
    /// </summary>
    public string ToFastUEID(GameDefinitionType defType, int id)
    {
        if (cachedFastUEID.isNull)
        {
            cachedFastUEID.Set(ToFastUEID_STATIC(defType, id));
        }

        return cachedFastUEID.reference.ToString();
    }

    /// <summary>
    /// Formats the enum's integer value and the ID joined by an underscore, for example type value
    /// 3 and ID 12 give "3_12".
    /// </summary>
    public static string ToUEID_STATIC(GameDefinitionType defType, int id)
    {
        return $"{(int)defType}_{id}";
    }

    public static UEID ToFastUEID_STATIC(GameDefinitionType defType, int id)
    {
        return new UEID(defType, id);
    }

    public virtual Sprite SpecificIcon { get { return null; } }
    public virtual bool HasHeadgearIcon { get { return false; } }
    public virtual bool HasToolIcon { get { return false; } }

    [NonSerialized] private Ref<bool> cached_MatchesExpansions;
    /// <summary>
    /// Computed once and cached; ClearLocalization does not reset it. The order matters. While
    /// playing, an early-access lock forces false. With the demo enabled, DisabledInDemo forces
    /// false. Otherwise the result needs ContentDisabled to be false and the owner to have the
    /// asset's expansion.
    /// </summary>
    public bool MatchesExpansions
    {
        get
        {
            if (!cached_MatchesExpansions.isSet)
            {
                bool value = false;
                if (Application.isPlaying && IsEAUnlocked() == false)
                {
                    value = false;
                }
                else if (GConfig.I.demoEnabled && DisabledInDemo)
                {
                    value = false;
                }
                else
                {
                    value = ContentDisabled == false && ExpansionChecker.HasExpansion(expansion);
                }
                cached_MatchesExpansions.Set(value);
            }

            return cached_MatchesExpansions.r;
        }
    }

    /// <summary>
    /// Subclasses prepend this to localization keys; the empty default makes the keys use the asset
    /// name alone.
    /// </summary>
    protected virtual string TextSuffix => "";

    /// <summary>
    /// Key is "info_" + suffix + lowercased asset name, for example an empty suffix and name
    /// "Wheat" give "info_wheat".
    /// </summary>
    public string InfoString => LocalizationEngine.GetTextOrNone("info_" + TextSuffix + name.ToLower());

    public virtual string GetDescription()
    {
        return LocalizationEngine.GetTextOrNone("desc_" + TextSuffix + name.ToLower());
    }

    /// <summary>
    /// Caches the Unity asset name on first read so later reads skip the engine's name lookup;
    /// cleared by ClearLocalization.
    /// </summary>
    private Ref<string> cachedName;
    public string Name
    {
        get
        {
            if (cachedName.isNull)
            {
                cachedName.Set(name);
            }

            return cachedName.reference;
        }
    }

    /// <summary>
    /// Two separate caches, so the coloured and uncoloured forms can both be kept and returned
    /// independently.
    /// </summary>
    [NonSerialized]
    private Ref<string> cachedColoredPrettyName, cachedPrettyName;
    /// <summary>
    /// The coloured branch recurses with forceNoColor true, so the plain name is built and cached
    /// first, then colourized and cached a second time. The coloured path is taken only when
    /// OConfig exists and allows coloured keywords.
    /// </summary>
    public virtual string GetPrettyName(bool forceNoColor = false)
    {
        if (!forceNoColor && OConfig.Instance != null && OConfig.Instance.allowColoredKeywords == true)
        {
            if (cachedColoredPrettyName.isSet)
            {
                return cachedColoredPrettyName.reference;
            }
            else
            {
                cachedColoredPrettyName.Set(Colorize(GetPrettyName(forceNoColor: true)));
                return cachedColoredPrettyName.reference;
            }
        }
        else
        {
            if (cachedPrettyName.isSet)
            {
                return cachedPrettyName.reference;
            }
            else
            {
                // CreatePrettyName is the override point; an empty result falls back to the raw
                // asset name, which is not capitalized.
                string output = CreatePrettyName();
                if (output.IsNullOrEmpty() == true)
                {
                    cachedPrettyName.Set(name);
                }
                else
                {
                    cachedPrettyName.Set(StringUtilities.CapitalizeWords(output));
                }

                return cachedPrettyName.reference;
            }
        }
    }

    public string Colorize(string txt) => ColorHelper.Colorize(txt, GDef);

    /// <summary>
    /// Drops the name caches so the next read re-fetches localized text, for example after a
    /// language change; MatchesExpansions and the UEID caches are left as they are.
    /// </summary>
    public void ClearLocalization()
    {
        cachedName.Unset();
        cachedPrettyName.Unset();
        cachedColoredPrettyName.Unset();
    }

    public virtual string CreatePrettyName()
    {
        // Looks up LocKey, which, unlike InfoString and GetDescription, keeps the name's original
        // case and adds no prefix.
        return StringUtilities.Capitalize(LocalizationEngine.GetText(LocKey));
    }
    
    public string LocKey => TextSuffix + name;

    public virtual bool LockedButVisible { get { return false; } }

    public virtual bool EncounteredWhenUnlocked => true;

    public virtual bool KnownWhenUnlocked => true;

    public bool IsUndefined
    {
        get
        {
            return ID == 0 && DefType == GameDefinitionType.EventDefinition;
        }
    }

    /// <summary>
    /// Read by MatchesExpansions; when true, the definition never matches expansions and so cannot
    /// count as unlocked from the start or through the cheat flags.
    /// </summary>
    public bool ContentDisabled;
    public bool DisabledInDemo;

    [Header("General")]
    public bool shownInAgepedia = true;

    [Header("Unlock")]
    public UnlockTrigger unlockTrigger = new UnlockTrigger();

    /// <summary>
    /// When true, SetEncountered skips queuing the unlock message but still advances the seen
    /// state.
    /// </summary>
    public bool unlockSilent;

    public bool unlockedFromStart;
    /// <summary>
    /// CanUnlock returns false first thing when this is set, before any other check.
    /// </summary>
    public bool neverUnlock;

    public GameExpansion expansion;
    public MechanicDefinition UnlockingMechanic;

    [NonSerialized]
    public Ref<List<ParameterizedTrait>> AllTraits;

    [NonSerialized]
    private Ref<DynamicTraits> _dynamicTraits;

    [NonSerialized]
    public bool filtered;

    public static bool VERBOSE_ENCOUNTERED = false;
    public static bool VERBOSE_DYNTRAITS = false;
    /// <summary>
    /// When true, dynamic traits exist only for definitions that have a save entry, created through
    /// GenerateDynamicTraits; when false, the getter fetches from the save data without checking
    /// first.
    /// </summary>
    public static bool OPTIMIZE_DYN_TRAITS = true;
    /// <summary>
    /// Asset name that the verbose dynamic-trait logging focuses on.
    /// </summary>
    public static string VERBOSE_GED_NAME = "Science";

    /// <summary>
    /// Static, so every definition shares it; the global trait queries below add these to or check
    /// them alongside each definition's own traits.
    /// </summary>
    public static List<ParameterizedTrait> GlobalTraits = new List<ParameterizedTrait>();
    /// <summary>
    /// Virtual so subclasses can reset extra unlock data; this base clears the start flag and
    /// replaces the trigger with a fresh one.
    /// </summary>
    public virtual void UnlockData_Reset()
    {
        unlockedFromStart = false;
        unlockTrigger = new UnlockTrigger();
    }
    public void UnlockData_Start()
    {
        unlockedFromStart = true;
    }

    public bool IsSeenThisGame() => Game.I.PlayerProfileData.IsSeenThisGame(this);
    public void SetSeenThisGame(bool choice) => Game.I.PlayerProfileData.SetSeenThisGame(this, choice);
    
    public void AdvanceSeenStateTo(GEDSeenState seenState) => Game.I.PlayerProfileData.AdvanceSeenStateTo(this, seenState);

    /// <summary>
    /// Checks run in order: never-unlock, already unlocked now or at end, then the trigger unless
    /// skipTrigger is true. The first failing check returns false.
    /// </summary>
    public bool CanUnlock(bool skipTrigger = false)
    {
        if (neverUnlock == true)
        {
            return false;
        }

        if (HasAlreadyBeenUnlocked() == true)
        {
            return false;
        }

        if (skipTrigger == false && InternalUnlockTrigger() == false)
        {
            return false;
        }

        return true;
    }
    protected virtual bool InternalUnlockTrigger()
    {
        return unlockTrigger.CheckTrigger();
    }
    
    /// <summary>
    /// Hands the unlock to the unlocks handler; showNow is passed through, and SetEncountered
    /// passes false.
    /// </summary>
    public void DirectUnlock(bool showNow = true)
    {
        Game.I.unlocksHandler.DirectUnlock(this, showNow);
    }

    /// <summary>
    /// Returns early when already unlocked unless forced, so the seen state and subclass hook run
    /// once per real unlock; force lets them run again.
    /// </summary>
    public void SetUnlocked(bool force = false)
    {
        if (IsUnlocked() == true && force == false) { return; }

        if (DConfig.I.unlockVerbose) 
            Debug.Log("Unlocks - Unlocked " + name);

        AdvanceSeenStateTo(GEDSeenState.Unlocked);

        SetUnlocked_Internal();
    }
    protected virtual void SetUnlocked_Internal()
    {

    }

    /// <summary>
    /// Order is significant. Traits always pass, and the early-access gate comes next.
    /// Unlocked-from-start counts only with matching expansions. The tutorial scene and an
    /// uninitialised profile return false before the cheat flags can apply, and the cheats also
    /// need matching expansions. After all that, the profile's record decides.
    /// </summary>
    public bool IsUnlocked()
    {
        if (DefType == GameDefinitionType.Trait)
        {
            //Traits dont unlock at all, they depend on the things they are attached to.
            return true;
        }

        if (IsEAUnlocked() == false)
        {
            return false;
        }

        var matchesExpansions = MatchesExpansions;
        if (IsUnlockedFromTheStart() && matchesExpansions == true)
        {
            return true;
        }

        if (Config.IN_TUTORIAL_SCENE == true)
        {
            return false;
        }

        if (PlayerProfileData.initialised == false)
        {
            return false;
        }

        if (TConfig.I.UnlockEverything == true && matchesExpansions == true)
        {
            return true;
        }

        if (TConfig.I.CheatForLocalization == true && matchesExpansions == true)
        {
            return true;
        }

        return PlayerProfileData.I.IsUnlocked(this);
    }

    /// <summary>
    /// Returns true when early access is off or no mechanic gates this definition; otherwise the
    /// mechanic's own state decides.
    /// </summary>
    public virtual bool IsEAUnlocked()
    {
        if (GConfig.I.eaEnabled == false)
        {
            return true;
        }

        if (UnlockingMechanic == null)
        {
            return true;
        }

        //Local mechanic can override.
        return UnlockingMechanic.IsEAUnlocked();
    }

    public bool IsLocked()
    {
        return IsUnlocked() == false;
    }

    public bool IsLockedButVisible()
    {
        return IsLocked() == true && LockedButVisible == true;
    }

    /// <summary>
    /// Any trigger overrides the unlockedFromStart flag, so a definition with a trigger is never
    /// unlocked from the start here.
    /// </summary>
    public virtual bool IsUnlockedFromTheStart()
    {
        //Regardless.
        if (unlockTrigger.HasTrigger() == true)
        {
            return false;
        }

        if (unlockedFromStart == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Locked definitions are always unknown; unlocked ones are unknown only if not yet encountered
    /// and KnownWhenUnlocked is false.
    /// </summary>
    public bool IsUnknown()
    {
        if (IsLocked() == true)
        {
            return true;
        }

        if (IsEncountered() == false && KnownWhenUnlocked == false)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false when no player profile exists, unless the definition is unlocked from the
    /// start.
    /// </summary>
    public bool IsUnlockedAtEnd()
    {
        if (IsUnlockedFromTheStart())
        {
            return true;
        }
        if (Game.I.PlayerProfileData == null)
        {
            return false;
        }
        return Game.I.PlayerProfileData.IsUnlockedAtEnd(this);
    }

    public bool HasAlreadyBeenUnlocked()
    {
        return IsUnlocked() || IsUnlockedAtEnd();
    }

    /// <summary>
    /// Marks the definition seen this game, then propagates to every trait before the encountered
    /// check, so traits are marked even when this definition is already encountered. A locked
    /// definition is unlocked without an immediate popup.
    /// </summary>
    public void SetEncountered()
    {
        if (IsSeenThisGame() == false)
        {
            SetSeenThisGame(true);
        }

        //For things like Ingredient <-> Product, where a product is a ColoredIngredient. Since coloredIngredients are traits of Products, setting the trait "encountered" should make the Product "encountered" as well.
        if (AllTraits.isSet == true)
        {
            for (int iTrait = 0; iTrait < AllTraits.r.Count; iTrait++)
            {
                AllTraits.r[iTrait].trait.SetEncountered();
            }
        }

        if (IsUnlocked() == false)
        {
            DirectUnlock(false);
        }

        // If the direct unlock above has made IsUnlocked true and EncounteredWhenUnlocked holds,
        // IsEncountered already returns true, and this block is skipped.
        if (IsEncountered() == false)
        {
            if (VERBOSE_ENCOUNTERED)
            {
                Debug.LogError("[Enc] Encountered: " + name);
            }

            AdvanceSeenStateTo(GEDSeenState.Encountered);

            // The message is queued only for visible, non-silent definitions outside the tutorial,
            // excluding traits, type value 0 and scale definitions.
            if (shownInAgepedia == true && unlockSilent == false && Game.I.tutorialController.IsCurrentlyShowing() == false && DefType != GameDefinitionType.Trait && DefType != 0 && DefType != GameDefinitionType.ScaleDefinition)
            {
                Game.I.unlockMessage.EnqueueUnlock(this, UnlockMessageType.Unlocked);
            }

            if (AllTraits.isSet == true)
            {
                for (int iTrait = 0; iTrait < AllTraits.r.Count; iTrait++)
                {
                    ParameterizedTrait pTrait = AllTraits.r[iTrait];
                    pTrait.trait.SetUnlocked();
                    pTrait.trait.SetEncountered();
                }
            }

            SetEncountered_Inner();
        }
    }

    protected virtual void SetEncountered_Inner()
    {

    }

    /// <summary>
    /// Unlocked definitions count as encountered when EncounteredWhenUnlocked is true; both cheat
    /// flags also force true without any expansion check; otherwise the profile decides.
    /// </summary>
    public bool IsEncountered()
    {
        if (EncounteredWhenUnlocked == true && IsUnlocked() == true)
        {
            return true;
        }

        if (TConfig.I.UnlockEverything)
        {
            return true;
        }

        if (TConfig.I.CheatForLocalization)
        {
            return true;
        }

        return Game.I.PlayerProfileData.IsEncountered(this);
    }

    public bool IsToBeEncountered()
    {
        return IsUnlocked() && IsEncountered() == false;
    }

    public void SetAlreadyExamined()
    {
        Game.I.PlayerProfileData.AdvanceSeenStateTo(this, GEDSeenState.Examined);
    }

    public bool IsAlreadyExamined()
    {
        return Game.I.PlayerProfileData.IsExamined(this);
    }

    public bool IsToBeExamined()
    {
        return IsAlreadyExamined() == false;
    }

    /// <summary>
    /// Creates the list if needed and then resets it to defaults; this must run before
    /// AddDynamicTrait or RemoveDynamicTrait, which use AllTraits.r directly.
    /// </summary>
    public void InitTraits()
    {
        if (AllTraits.isNull)
        {
            AllTraits.Set(new List<ParameterizedTrait>());
        }

        ClearToDefaultTraits();
    }

    protected virtual TraitDefinition[] DefaultTraits { get { return null; } }

    #region TraitMethods

    /// <summary>
    /// Linear scan of the shared global list, matching by runtime type, so subclasses of T also
    /// match.
    /// </summary>
    public static bool HasGlobalTrait<T>() where T : TraitDefinition
    {
        for (int iTrait = 0; iTrait < GlobalTraits.Count; iTrait++)
        {
            if (GlobalTraits[iTrait].trait is T)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sums ValueDyn of each global trait of type T, for example two matches with 2 and 3 give 5;
    /// no match gives 0.
    /// </summary>
    public static int ValueFromGlobalTraits<T>() where T : TraitDefinition
    {
        int sum = 0;
        for (int iTrait = 0; iTrait < GlobalTraits.Count; iTrait++)
        {
            ParameterizedTrait pTrait = GlobalTraits[iTrait];
            if (pTrait.trait is T)
            {
                sum += pTrait.ValueDyn;
            }
        }

        return sum;
    }

    /// <summary>
    /// Checks the definition's own traits first, then the shared global list; an unset AllTraits is
    /// skipped rather than treated as an error.
    /// </summary>
    public bool HasTraitAlsoGlobal<T>() where T : TraitDefinition
    {
        if (AllTraits.isSet == true)
        {
            for (int iTrait = 0; iTrait < AllTraits.r.Count; iTrait++)
            {
                if (AllTraits.r[iTrait].trait is T)
                {
                    return true;
                }
            }
        }

        for (int iGlob = 0; iGlob < GlobalTraits.Count; iGlob++)
        {
            if (GlobalTraits[iGlob].trait is T)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds local and global matches together, for example a local T trait worth 2 and a global one
    /// worth 3 give 5.
    /// </summary>
    public int ValueFromTraits<T>() where T : TraitDefinition
    {
        int sum = 0;

        if (AllTraits.isSet == true)
        {
            for (int iTrait = 0; iTrait < AllTraits.r.Count; iTrait++)
            {
                ParameterizedTrait pTrait = AllTraits.r[iTrait];
                if (pTrait.trait is T)
                {
                    sum += pTrait.ValueDyn;
                }
            }
        }

        for (int iGlob = 0; iGlob < GlobalTraits.Count; iGlob++)
        {
            ParameterizedTrait pTrait = GlobalTraits[iGlob];
            if (pTrait.trait is T)
            {
                sum += pTrait.ValueDyn;
            }
        }

        return sum;
    }

    /// <summary>
    /// Lazy iterator over current traits, dynamic ones included; yields nothing while AllTraits is
    /// unset.
    /// </summary>
    public IEnumerable<ParameterizedTrait> AllAgepediaTraits()
    {
        if (AllTraits.isNull == true) { yield break; }

        for (int iTrait = 0; iTrait < AllTraits.r.Count; iTrait++)
        {
            ParameterizedTrait pt = AllTraits.r[iTrait];
            if (pt.trait.shownInAgepedia == true)
            {
                yield return pt;
            }
        }
    }

    /// <summary>
    /// One static list reused by every definition: each call clears and refills it, so a caller
    /// must finish with the result before any other definition calls AllStaticAgepediaTraits.
    /// </summary>
    public static List<ParameterizedTrait> staticAgepediaTraits_Cache = new List<ParameterizedTrait>();
    /// <summary>
    /// Uses only DefaultTraits, so the result ignores dynamic traits and does not need InitTraits
    /// to have run.
    /// </summary>
    public List<ParameterizedTrait> AllStaticAgepediaTraits()
    {
        staticAgepediaTraits_Cache.Clear();

        var allDef = DefaultTraits;
        if (ListUtilities.IsNotNull(allDef) == true)
        {
            for (int iTrait = 0; iTrait < allDef.Length; ++iTrait)
            {
                TraitDefinition trait = allDef[iTrait];
                if (trait.shownInAgepedia == true)
                {
                    staticAgepediaTraits_Cache.Add(trait.DefaultParameterized);
                }
            }
        }

        return staticAgepediaTraits_Cache;
    }

    /// <summary>
    /// True once the list exists, even when it is empty.
    /// </summary>
    public bool HasTraits()
    {
        return AllTraits.isSet;
    }

    //DYNAMIC TRAIT STUFF
    public bool HasDynTraits => DynamicTraits != null && DynamicTraits.Pairs.Count > 0;

    /// <summary>
    /// Asks the save data to create this definition's dynamic trait entry; does nothing when
    /// OPTIMIZE_DYN_TRAITS is off.
    /// </summary>
    public void GenerateDynamicTraits()
    {
        if (OPTIMIZE_DYN_TRAITS == false)
        {
            return;
        }

        Game.I.SaveGameData.GameDefsData.GenerateDynamicTraits(this);
    }

    /// <summary>
    /// Returns null when the game is not ready, there is no save data, or, in optimized mode, no
    /// entry exists. On the first successful fetch it caches the set and calls AddDynamicTo for
    /// each pair, so the first read after the cache is emptied also links the traits.
    /// </summary>
    public DynamicTraits DynamicTraits
    {
        get
        {
            if (_dynamicTraits.isSet == true)
            {
                return _dynamicTraits.reference;
            }
            else
            {
                if (Game.Ready == false)
                {
                    return null;
                }

                if (Game.I.SaveGameData == null)
                {
                    return null;
                }

                if (OPTIMIZE_DYN_TRAITS == true)
                {
                    if (Game.I.SaveGameData.GameDefsData.TryGetDynamicTraits(this, out DynamicTraits _) == false)
                    {
                        return null;
                    }
                }

                var saved = Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this);

                _dynamicTraits.Set(saved);

                for (int iTrait = 0; iTrait < _dynamicTraits.reference.Pairs.Count; iTrait++)
                {
                    _dynamicTraits.reference.Pairs[iTrait].ptr.AddDynamicTo(this);
                    if (VERBOSE_DYNTRAITS)
                    {
                        Debug.LogError("ADD DYNAMIC TO " + name);
                    }
                }

                if (VERBOSE_DYNTRAITS && name == VERBOSE_GED_NAME)
                {
                    Cat.Debug.LogError(name + " GET - HASH for local " + _dynamicTraits.reference.GetHashCode() + " SAVED " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).GetHashCode());
                }

                return _dynamicTraits.reference;
            }
        }
    }

    public bool AlreadyHasDynTraits => HasDynTraits;
    
    //Clearing dynamic traits ALWAYS means just clearing the save file and the GED. No UI REGEN or such should be done here!
    public void ClearDynamicTraits(bool alsoRegenerate = true)
    {
        if (VERBOSE_DYNTRAITS && name == VERBOSE_GED_NAME && HasDynTraits)
        {
            Debug.LogError(name + " PRE CLEAR - HASH for local " + DynamicTraits.GetHashCode() + " SAVED " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).GetHashCode());
            Debug.LogError(name + " PRE CLEAR  The DynamicTraits pairs are " + DynamicTraits.Pairs.Count);
            Debug.LogError(name + " PRE CLEAR The SaveGameData has " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).Pairs.Count);
        }
        if (HasDynTraits)
        {
            for (int iTrait = 0; iTrait < DynamicTraits.Pairs.Count; iTrait++)
            {
                DynamicTraits.Pairs[iTrait].ptr.RemoveDynamicFrom(this);

                if (VERBOSE_DYNTRAITS)
                {
                    Debug.LogError("REMOVE DYNAMIC FROM " + name);
                }
            }

            DynamicTraits.Clear();
        }

        if (alsoRegenerate)
        {
            RegenerateDynamicTraits();
        }
        else
        {
            RegenerateInitialAllTraits();
        }

        if (VERBOSE_DYNTRAITS && HasDynTraits && name == VERBOSE_GED_NAME)
        {
            Cat.Debug.LogError(name + " POST CLEAR - HASH for local " + DynamicTraits.GetHashCode() + " SAVED " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).GetHashCode());
            Debug.LogError(name + " POST CLEAR  The SaveGameData has " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).Pairs.Count);
            Debug.LogError(name + " POST CLEAR  The DynamicTraits pairs are " + DynamicTraits.Pairs.Count);            
        }

        if (VERBOSE_DYNTRAITS && name == VERBOSE_GED_NAME)
        {
            foreach (var trait in AllTraits.r)
            {
                Cat.Debug.LogError(name + " has trait " + trait.GDef.name);
            }
        }
    }
    
    //NOTE: The order of these two statements might matter.
    public void RegenerateDynamicTraits()
    {
        _dynamicTraits.Unset();
        var traits = DynamicTraits;

        if (VERBOSE_DYNTRAITS && Game.I.SaveGameData != null)
        {
            if (name == VERBOSE_GED_NAME && HasDynTraits)
            {                
                Debug.LogError(name + " REGENERATE dyn traits");
                Debug.LogError(name + " The SaveGameData has " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).Pairs.Count);
                Debug.LogError(name + " HASH for local " + DynamicTraits?.GetHashCode() + " SAVED " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).GetHashCode());
            }
        }

        RegenerateInitialAllTraits();

        if (HasDynTraits)
        {
            foreach (DynamicTraits.TraitPair pair in DynamicTraits.Pairs)
            {
                if (VERBOSE_DYNTRAITS)
                {
                    Cat.Debug.LogError(name + " Adding dynamic trait " + pair.ptr.trait.name + " to " + name);
                }
                if (AllTraits.r.Contains(pair.ptr) == false)
                {
                    AllTraits.r.Add(pair.ptr);
                }
            }
        }
    }

    /// <summary>
    /// Requires DynamicTraits to be non-null; re-links each saved pair to this definition without
    /// changing AllTraits.
    /// </summary>
    public void ReassignTraitsPostLoad()
    {
        for (int iTrait = 0; iTrait < DynamicTraits.Pairs.Count; iTrait++)
        {
            DynamicTraits.Pairs[iTrait].ptr.AddDynamicTo(this);

            if (VERBOSE_DYNTRAITS)
            {
                Debug.LogError("ADD DYNAMIC TO " + name);
            }
        }
    }

    public void ClearOrRegenerateDynTraits()
    {
        if (DefType == GameDefinitionType.ResourceType)
        {
            RegenerateDynamicTraits();
        }
        else
        {
            RegenerateDynamicTraits();
        }
    }

    public virtual Sprite BGIcon { get { return null; } }

    /// <summary>
    /// Order: record the trait for the recap menu, make sure a save entry exists, then add it to
    /// the dynamic set and to AllTraits before linking. duration is not read by this method.
    /// </summary>
    public void AddDynamicTrait(ParameterizedTrait trait, int duration = 0)
    {
        if (VERBOSE_DYNTRAITS)
        {
            Debug.LogError("ADDED NEW DYNAMIC TRAIT " + trait.GetPrettyName() + " TO " + name);
        }

        Game.I.BoonsRecapMenu.AddTrait(trait, this);

        GenerateDynamicTraits();
        DynamicTraits.Add(trait);
        AllTraits.r.Add(trait);
        trait.AddDynamicTo(this);

        if (VERBOSE_DYNTRAITS)
        {
            Debug.LogError("The current list has " + (DynamicTraits.Pairs.Count));
            Debug.LogError("The SaveGameData has " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).Pairs.Count);
            Cat.Debug.LogError("HASH for local " + DynamicTraits.GetHashCode() + " SAVED " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).GetHashCode());            
        }
    }

    /// <summary>
    /// Removal from the local dynamic set is skipped when it is empty, but AllTraits removal and
    /// unlinking still run.
    /// </summary>
    public void RemoveDynamicTrait(ParameterizedTrait trait)
    {
        if (VERBOSE_DYNTRAITS)
        {
            Debug.LogError("REMOVE DYNAMIC " + trait.GetPrettyName() + " FROM " + name);
        }

        if (HasDynTraits)
        {
            DynamicTraits.Remove(trait);    //Just makes the DynamicTraits, indepdentently from the save file.
        }

        //There might not be a  GenerateDynamicTraits() here, because there must have been one done earlier.

        AllTraits.r.Remove(trait);
        trait.RemoveDynamicFrom(this);   //Actually removes the save file.


        if (VERBOSE_DYNTRAITS)
        {
            Debug.LogError("The SaveGameData has " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).Pairs.Count);
        }        

        if (VERBOSE_DYNTRAITS)
        {
            Cat.Debug.LogError("HASH for local " + DynamicTraits.GetHashCode() + " SAVED " + Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).GetHashCode());
        }
    }
    #endregion

    /// <summary>
    /// ClearDynamicTraits ends by appending dynamic pairs, but the following
    /// RegenerateInitialAllTraits clears AllTraits and refills only defaults, so the list ends with
    /// default traits plus whatever InitDynamicData adds.
    /// </summary>
    public void ClearToDefaultTraits()
    {
        ClearDynamicTraits(alsoRegenerate: true);
        RegenerateInitialAllTraits();
    }

    /// <summary>
    /// Reuses the existing list instance when there is one, adds each non-null default's
    /// DefaultParameterized in array order, and then runs the InitDynamicData hook.
    /// </summary>
    private void RegenerateInitialAllTraits()
    {
        if (AllTraits.isNull)
        {
            AllTraits.Set(new List<ParameterizedTrait>());
        }
        else
        {
            AllTraits.r.Clear();
        }

        var traits = DefaultTraits;

        if (ListUtilities.IsNotNull(traits))
        {
            for (int iTrait = 0; iTrait < traits.Length; iTrait++)
            {
                TraitDefinition trait = traits[iTrait];
                if (trait == null) { continue; }
                AllTraits.r.Add(trait.DefaultParameterized);
            }
        }

        InitDynamicData();

        if (VERBOSE_DYNTRAITS && name == VERBOSE_GED_NAME)
        {
            foreach (var trait in AllTraits.r)
            {
                Cat.Debug.LogError(name + " AT RegenerateInitialAllTraits has trait " + trait.GDef.name);
            }
        }
    }

    /// <summary>
    /// Matches by the trait's ID, not by reference, so two ParameterizedTrait objects of the same
    /// definition both match; it returns false while AllTraits is unset.
    /// </summary>
    public bool HasTrait(TraitDefinition trDef)
    {
        if (AllTraits.isNull)
        {
            return false;
        }

        for (int iTrait = 0; iTrait < AllTraits.r.Count; iTrait++)
        {
            if (AllTraits.r[iTrait].trait.ID == trDef.ID)
            {
                return true;
            }
        }

        return false;
    }

    public virtual void InitDynamicData()
    {

    }

    public virtual void InitialiseData()
    {

    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so reference-typed fields point to the same objects in
    /// the clone; the as-cast gives null when this instance is not a T.
    /// </summary>
    public T Clone<T>() where T : GameElementDefinition
    {
        return MemberwiseClone() as T;
    }

    /// <summary>
    /// Returns false for start-unlocked definitions when UnlocksHandler.COUNT_UNLOCKED_FROM_START
    /// is false; otherwise the definition must be both visible and encountered.
    /// </summary>
    public bool CountAsEncountered()
    {
        if (UnlocksHandler.COUNT_UNLOCKED_FROM_START == false && IsUnlockedFromTheStart())
        {
            //SINCE THERE ARE NO VISUAL CUES TO THIS IF THE GAME BEGINS WITH HIS MUCH KNOWLEDGE (which is the menu), lets just ignore them.
            return false;
        }

        return CountAsVisible() && IsEncountered();
    }

    /// <summary>
    /// Virtual so subclasses can narrow visibility; the base uses the shownInAgepedia flag alone.
    /// </summary>
    public virtual bool CountAsVisible()
    {
        return shownInAgepedia;
    }
}
