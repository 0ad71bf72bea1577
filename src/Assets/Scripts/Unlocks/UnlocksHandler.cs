/*
 * Chooses which game definitions get unlocked and counts unlock and encounter progress. UnlockNext
 * walks the possibleUnlocks table and gets candidates for each type from GetNextUnlockableDefs. It
 * hands them to InternalUnlock, which either parks a definition at the unlock-at-end state or
 * unlocks it and queues its messages. The count properties all iterate the selections from
 * EnumerateUnlockableDefTypes and recompute on every read. unlockOutOfGame is shared state:
 * UnlockMechanicAndItsDefs raises it around its loop so that InternalUnlock queues messages even
 * when no game is started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using System.Linq;
using UnityEngine.Analytics;

public class UnlocksHandler {
    /// <summary>
    /// Static, so every instance shares it. When true, start-unlocked definitions count in
    /// NUnlockedElements and, unless the caller overrides it, in NEncounteredOf.
    /// </summary>
    public static bool COUNT_UNLOCKED_FROM_START = true;
    public bool unlockOutOfGame;
    /// <summary>
    /// One entry per type that UnlockNext tries, in this order. Elders have maxNumber 0 and
    /// forceTriggerOnly, so they get no cap and no extra picks, and every triggered elder is
    /// returned. Mechanics are not capped either. GetNextUnlockableDefs looks types up with First,
    /// which throws for any type missing here.
    /// </summary>
    List<PossibleUnlock> possibleUnlocks = new List<PossibleUnlock>() {
        new PossibleUnlock(GameDefinitionType.EventDefinition,    1, true, false),
        new PossibleUnlock(GameDefinitionType.BuildingDefinition, 1, true, false),
        new PossibleUnlock(GameDefinitionType.ElderDefinition,    0, false, true),
        new PossibleUnlock(GameDefinitionType.MechanicDefinition, 1, false, false),
    };

    [System.Serializable]
    public class PossibleUnlock{
        public GameDefinitionType defType;
        public int maxNumber;
        public bool limitMax;
        public bool forceTriggerOnly;

        public PossibleUnlock(GameDefinitionType defType, int maxNumber, bool limitMax, bool forceTriggerOnly) {
            this.defType = defType;
            this.maxNumber = maxNumber;
            this.limitMax = limitMax;
            this.forceTriggerOnly = forceTriggerOnly;
        }
    }

    /// <summary>
    /// Unlocks every expansion-matching definition that is unlocked from the start, then empties
    /// the unlock message queue and stops the game log queue.
    /// </summary>
    public void CheckFirstGameUnlocks () {
        foreach (GameElementDefinition def in DefinitionsHelper.GetEveryGameDefinition()) {
            if (def.MatchesExpansions) {
                if (def == null) {
                    Debug.LogError("Null def on first game unlock");
                } else if (def.IsUnlockedFromTheStart()) {
                    def.SetUnlocked(true);
                }
            }
        }
		Game.I.unlockMessage.ClearQueue();
		Game.I.gameLogGUI.StopQueue ();
    }

    /// <summary>
    /// convertUnlockAtEnd is true here, so a definition already parked at unlock-at-end is still
    /// fully unlocked. showNow chooses between showing the message at once and only queueing it.
    /// </summary>
    public void DirectUnlock(GameElementDefinition def, bool showNow = true) {
        InternalUnlock(def, true, showNow);
    }

    /// <summary>
    /// Returns every definition picked this turn, or an empty list when content unlocks are off.
    /// Some types are skipped by config: buildings under daily unlock, elders when elders are off,
    /// and events when all events start unlocked. Each pick is unlocked with showNow false, so its
    /// message waits in the queue.
    /// </summary>
    public List<GameElementDefinition> UnlockNext () {
        List<GameElementDefinition> list = new List<GameElementDefinition>();

		if (!GConfig.I.enableContentUnlocks) {
			return list;
		}

        foreach (PossibleUnlock tUnlock in possibleUnlocks) {
            if (GConfig.I.enableDailyUnlock) {
                if (tUnlock.defType == GameDefinitionType.BuildingDefinition) {
                    continue;
                }
            }
            if (!GConfig.I.EnableElders) {
                if (tUnlock.defType == GameDefinitionType.ElderDefinition) {
                    continue;
                }
            }
            if (GConfig.I.unlockAllEventsFromStart) {
                if (tUnlock.defType == GameDefinitionType.EventDefinition) {
                    continue;
                }
            }

            List<GameElementDefinition> toUnlock = GetNextUnlockableDefs(tUnlock.defType);
            foreach (GameElementDefinition def in toUnlock) {
                InternalUnlock(def, true, false);
            }

            list.AddRange(toUnlock);
        }
        return list;
    }

    /// <summary>
    /// Builds one type's candidate list in stages. It starts with definitions that can unlock and
    /// whose trigger is unlockAtEnd. For mechanics it applies a demo filter and then a cut to the
    /// lowest AutoSort group. It then applies a roulette cap when limitMax is set and a top-up to
    /// maxNumber from other triggered definitions. Last, for mechanics, it adds the elements each
    /// picked mechanic unlocks.
    /// </summary>
    public List<GameElementDefinition> GetNextUnlockableDefs (GameDefinitionType defType) {
        PossibleUnlock tUnlock = possibleUnlocks.First(x => x.defType == defType);

        List<GameElementDefinition> unlockables = new List<GameElementDefinition>();
        List<GameElementDefinition> defs = DefinitionsHelper.GetAllGameDefinitions(tUnlock.defType);

        for (int i = 0; i < defs.Count; i++) {
            GameElementDefinition def = defs[i];
            if (def.CanUnlock () && def.unlockTrigger.unlockAtEnd) {
                unlockables.Add (def);
            }
        }

        bool isMechanicDef = tUnlock.defType == GameDefinitionType.MechanicDefinition;
        // Example: mechanic candidates with AutoSort 2, 2 and 5 leave the two with 2. With no cap
        // both stay, and extra becomes 1 - 2, so there is no top-up.
        if (isMechanicDef) {
            // NEW: Mechanics skip in demos
            unlockables = unlockables.LWhere(def => (def as MechanicDefinition).CheckCanBeUnlocked_SkipInDemo());

            // NEW GROUP SKIP
            unlockables = unlockables.MinByAll(def => (def as MechanicDefinition).AutoSort).ToList();
        }
		
        if (tUnlock.limitMax) {
            unlockables = RandomUtilities.RouletteSelectNonRepeating(tUnlock.maxNumber, unlockables);
        }

        #region [MODDED] UNLOCKS WITHOUT TRIGGERS
        DLog("Got " + unlockables.Count + " unlockables with triggers");
        // For events maxNumber is 1. If the roulette kept one candidate, extra is 0. With no
        // triggered candidate, extra is 1 and one definition is drawn from those that can unlock
        // and have a trigger.
        int extra = tUnlock.maxNumber - unlockables.Count;
        if (extra > 0 && !tUnlock.forceTriggerOnly) {
            List<GameElementDefinition> extraUnlockables = new List<GameElementDefinition>();
            for (int i = 0; i < defs.Count; i++) {
                GameElementDefinition def = defs[i];
                if (def.CanUnlock() && def.unlockTrigger.HasTrigger()) {
                    extraUnlockables.Add(def);
                }
            }

            extraUnlockables = RandomUtilities.RouletteSelectNonRepeating(extra, extraUnlockables);
            DLog("Got " + extraUnlockables.Count + " more unlockables without triggers");
            unlockables.AddRange(extraUnlockables);
        }
        #endregion

        if (isMechanicDef) {
            // The count is fixed before the loop, so elements appended inside it are not read back
            // as mechanics. The result can therefore hold non-mechanic definitions, and UnlockNext
            // unlocks those as well.
            int amountToUnlock = unlockables.Count;

            // WE PATCH HERE UNLOCKS SO THAT ITS UNLOCKED ELEMENTS ARE IMMEDIATELY UNLOCKED
            for (int i = 0; i < amountToUnlock; i++) {
                MechanicDefinition def = unlockables[i] as MechanicDefinition;
                foreach (GameElementDefinition elem in def.UnlockedElements) {
                    // Null entries are logged and skipped; only elements matching the active
                    // expansions are added.
                    if (elem == null) {
                        Debug.LogWarning("Mechanic " + def.name + " has null unlocked element");
                    } else if (elem.MatchesExpansions) {
                        unlockables.Add(elem);
                    }
                }
            }
        }

        return unlockables;
    }

    void DLog (string msg) {
        if (DConfig.I.unlockVerbose) {
            Debug.Log("[Unlock] "+msg);
        }
    }

    /// <summary>
    /// Leaves already unlocked definitions untouched. Without convertUnlockAtEnd, a definition
    /// whose trigger is unlockAtEnd is only advanced to the UnlockedAtEnd seen state, and one
    /// already at that state is skipped. With convertUnlockAtEnd, the definition goes straight to a
    /// full unlock.
    /// </summary>
    void InternalUnlock(GameElementDefinition def, bool convertUnlockAtEnd = false, bool showNow = true) {
        if (def.IsUnlocked() || (def.IsUnlockedAtEnd() && !convertUnlockAtEnd)) {
            DLog("Already unlocked " + def.name);
            return;
        }
        
		if (def.unlockTrigger.unlockAtEnd && !convertUnlockAtEnd) {
            DLog("NEW UNLOCK-AT-END: " + def.name);
            def.AdvanceSeenStateTo(GEDSeenState.UnlockedAtEnd);
        } else {
            // && binds tighter than ||, so a mechanic counts as silent only when it is flagged
            // silent, while every event is silent.
            bool isSilent = def.unlockSilent 
                || def.DefType == GameDefinitionType.MechanicDefinition && (def as MechanicDefinition).IsSilent 
                || def.DefType == GameDefinitionType.EventDefinition;

			DLog("NEW UNLOCK: " + def.name);

			// The unlock message needs a started game or the out-of-game flag, plus a definition
			// that is not silent and appears in the Agepedia. The short message below does not
			// depend on game state.
			if ((unlockOutOfGame || Game.I.GameIsStarted())) {
                if (!isSilent && def.shownInAgepedia) {
                    if (showNow) {
                        Game.I.unlockMessage.EnqueueAndShowUnlock(def, UnlockMessageType.Unlocked);
                    } else {
                        Game.I.unlockMessage.EnqueueUnlock(def, UnlockMessageType.Unlocked);
                    }
				}
            }
            // Marked unlocked after the message is queued, whether or not one was.
            def.SetUnlocked(false);

            bool showShortMessage = true;
            if (isSilent) {
                showShortMessage = false;
            }

            if (def.DefType == GameDefinitionType.EventDefinition) {
                showShortMessage = false;
            }

            if (showShortMessage) {
                ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_def_unlocked", def.GetPrettyName(true)), def, null, true);
            }

        }
    }

    /// <summary>
    /// Counts definitions of one type that are not unlocked from the start, the same rule
    /// NTotalUnlockables applies to each selection.
    /// </summary>
    public int GetTotalUnlockables(GameDefinitionType defType) {
        List<GameElementDefinition> defs = DefinitionsHelper.GetAllGameDefinitions(defType);
        int amount = 0;
        foreach (GameElementDefinition def in defs) {
            if (!def.IsUnlockedFromTheStart()) {
                amount++;
            }
        }
        return amount;
    }

    public int NTotalUnlockables {
        get {
            int amount = 0;
            foreach (GameDefSelection defType in EnumerateUnlockableDefTypes()) {
                List<GameElementDefinition> defs = DefinitionsHelper.GetAllGameDefinitions(defType);
                int count = 0;
                foreach (GameElementDefinition def in defs) {
                    if (!def.IsUnlockedFromTheStart()) {
                        count++;
                    }
                }
                amount += count;
            }
            return amount;
        }
    }

    /// <summary>
    /// Denominator for the Records and FullAgepedia achievements and the encountered percentage
    /// icon; it counts only definitions shown in the Agepedia.
    /// </summary>
    public int NTotalElements {
        get {
            int amount = 0;
            foreach (GameDefSelection defType in EnumerateUnlockableDefTypes()) {
                List<GameElementDefinition> defs = DefinitionsHelper.GetAllGameDefinitions(defType);
                int count = 0;
                foreach (GameElementDefinition def in defs) {
                    if (def.shownInAgepedia) {
                        count++;
                    }
                }
                amount += count;
            }
            return amount;
        }
    }

    /// <summary>
    /// With COUNT_UNLOCKED_FROM_START false, start-unlocked definitions are excluded before the
    /// unlocked test.
    /// </summary>
    public int NUnlockedElements{
        get{
            int amount = 0;
            foreach (GameDefSelection defType in EnumerateUnlockableDefTypes()) {
                List<GameElementDefinition> defs = DefinitionsHelper.GetAllGameDefinitions(defType);
                int count = 0;
                foreach (GameElementDefinition def in defs) {
                    if (COUNT_UNLOCKED_FROM_START || !def.IsUnlockedFromTheStart()) {
                        if (def.IsUnlocked()) {
                            count++;
                        }
                    }
                }
                amount += count;
            }
            return amount;
        }
    }

    public int NEncounteredElements {
        get {
            int amount = 0;
            foreach (GameDefSelection defType in EnumerateUnlockableDefTypes()) {
                amount += NEncounteredOf(defType);
            }
            return amount;
        }
    }

    /// <summary>
    /// Skips start-unlocked definitions when either the argument is true or the static flag is
    /// false. With the flag true and no argument, they count if encountered.
    /// </summary>
    public int NEncounteredOf(GameDefSelection selection, bool neverCountUnlockedFromStart = false) {
        List<GameElementDefinition> defs = DefinitionsHelper.GetAllGameDefinitions(selection);
        int count = 0;
        foreach (GameElementDefinition elemDef in defs) {
            if ((neverCountUnlockedFromStart || !COUNT_UNLOCKED_FROM_START) && elemDef.IsUnlockedFromTheStart()) {
                continue;
            }

            if (elemDef.IsEncountered()) {
                count++;
            }
        }
        return count;
    }

    #region Parse defs
    /// <summary>
    /// Lazily yields selections in SortedDefTypes order: one per type, except traits, which yield
    /// one per TraitType value. A selection is yielded when it is visible or locked, and it carries
    /// IsLocked so callers can tell the two apart. Visibility is evaluated again on every
    /// enumeration.
    /// </summary>
    public IEnumerable<GameDefSelection> EnumerateUnlockableDefTypes() {
        foreach (GameDefinitionType defType in EventopediaSectionButtons.SortedDefTypes) {
            if (defType == GameDefinitionType.Trait) {
                foreach (TraitType type in Enum.GetValues(typeof(TraitType))) {
                    bool isLocked;
                    bool canSee = EventopediaSectionButtons.CanSeeInAgepedia(defType, type, out isLocked);
                    GameDefSelection selection = new GameDefSelection (defType, (TraitType)type);
                    selection.IsLocked = isLocked;
                    if (canSee || isLocked) {
                        yield return selection;
                    }
                }
            } else {
                bool isLocked;
                bool canSee = EventopediaSectionButtons.CanSeeInAgepedia(defType, TraitType.NONE, out isLocked);
                GameDefSelection selection = new GameDefSelection (defType, TraitType.NONE);
                selection.IsLocked = isLocked;
                if (canSee || isLocked) {
                    yield return selection;
                }
            }
        }
    }
    #endregion

    public void AssignEncounteredPercentage (ValuedIconUI iconUi) {
        int total = Game.I.unlocksHandler.NTotalElements;
        int current = Game.I.unlocksHandler.NEncounteredElements;
        iconUi.SetPercentage (current, total);
    }

    public void AssignMemoriesPercentage (ValuedIconUI iconUi) {
        int total = MonoSingleton<MechanicsHandler>.I.TotalUnlockableMemories();
        int current = MonoSingleton<MechanicsHandler>.I.CurrentUnlockedMemories();
        iconUi.SetPercentage (current, total);
    }

    /// <summary>
    /// Progress toward the next unlock, as the profile's counter over its per-unlock target.
    /// </summary>
    public void AssignMemoriesFactor (ValuedIconUI iconUi) {
        PlayerProfileData profileData = Game.I.PlayerProfileData;
        float current = profileData.CurrentProgressionCounter;
        float total = profileData.ProgressionTargetPerNextUnlock;
        iconUi.SetFactor (current, total);
    }
    
    /// <summary>
    /// True when any building in the container is unlocked; an empty container gives false.
    /// </summary>
    public bool IsEAUnlocked (BuildingResearchContainer container) {
        foreach (BuildingDefinition def in container.GetAllDefinitions()) {
            if (def.IsUnlocked()) {
                return true;
            }
        }
        return false;
    }

    #region MECHANICS
    /// <summary>
    /// A name that resolves to no mechanic ends the coroutine without unlocking anything.
    /// </summary>
    public IEnumerator UnlockMechanicAndItsDefs (string mechanicDefName) {
        MechanicDefinition mDef = MonoSingleton<MechanicsHandler>.I.GetMechanicDef(mechanicDefName);
        if (mDef != null) {
            yield return UnlockMechanicAndItsDefs(mDef);
        }
    }

    public IEnumerator UnlockMechanicAndItsDefs (MechanicDefinition mechanicDef) {
        MonoSingleton<MechanicsHandler>.I.Unlock(mechanicDef);

        // Raised only for this loop; InternalUnlock reads it to queue messages even when no game
        // is started.
        Game.I.unlocksHandler.unlockOutOfGame = true;
        foreach (GameElementDefinition unlockedElementDef in mechanicDef.UnlockedElements) {
            // Nulls, elements from other expansions, already unlocked elements and labels are
            // skipped. The rest are unlocked with showNow false and marked encountered.
            if (unlockedElementDef == null) {continue;}
            if (!unlockedElementDef.MatchesExpansions) {continue;}
            if (unlockedElementDef.IsUnlocked()) {continue;}
            
            // EXCEPTION FOR LABELS
            if (unlockedElementDef.DefType == GameDefinitionType.LabelDefinition) {continue;}

            unlockedElementDef.DirectUnlock(false);
            unlockedElementDef.SetEncountered();
        }
        Game.I.unlocksHandler.unlockOutOfGame = false;   

        // Afterwards, waits for the pass-turn controller's coroutine that shows pending unlocks
        // and instructions.
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }
    #endregion
}
