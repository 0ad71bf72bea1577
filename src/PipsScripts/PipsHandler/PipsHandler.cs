/*
 * Keeps the game's list of Pipo creatures and answers counting, filtering and picking queries over
 * it, spawns new ones, and holds definition lists loaded once for all instances. Pips enter
 * through Add, which can also unlock hints, and leave through Remove or Clear. Initialise must run
 * before any query because it creates the list. Several getters fill and return a reused list, so
 * a later call to a getter sharing that list overwrites the earlier result. Worker picking filters
 * with IsWorkableFreePip, then FindWorkableFreePipCloseTo sorts by distance and applies a
 * preference order.
 */
using Cat;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PipsHandler : MonoSingleton<PipsHandler>, IClearable
{
    [Header("Common Jobs")]
    public JobDefinition handymanJobDefinition;
    public JobDefinition builderJobDefinition;
    public JobDefinition planterJobDefinition;

    [Header("Common")]
    public RaceDefinition defaultRaceDef;
    public ClassDefinition defaultClassDef;
    public ClassDefinition middleClassDef;

    /// <summary>
    /// Holiday version seen on the previous frame, compared in AutoHolidaySwitch to detect a
    /// change.
    /// </summary>
    private HolidayVersion lastHolidayVersion;

    private List<Pipo> allPips;

    /// <summary>
    /// Last count produced by NAlivePips; VillageSize returns it during a turn pass instead of
    /// recounting.
    /// </summary>
    private int lastTurnVillageSize; 
    #region Monobehaviour Methods
    public void Update()
    {
        // Sets Creature's static per-frame counter back to zero each frame.
        Creature.CURR_PER_FRAME = 0;
        CheatMode();

        AutoHolidaySwitch();
    }

    /// <summary>
    /// Only when the version differs from the previous frame are professional pips given the hat
    /// for their job again; the stored version is then updated either way, so each change triggers
    /// one refresh.
    /// </summary>
    private void AutoHolidaySwitch()
    {
        if (GConfig.I.HolidayVersion != lastHolidayVersion)
        {
            // update all costumes
            foreach (Pipo pipo in allPips)
            {
                if (pipo.IsProfessional)
                {
                    pipo.SetHatFor(pipo.jobDefinition);
                }
            }
        }

        lastHolidayVersion = GConfig.I.HolidayVersion;
    }
    #endregion

    #region API
    /// <summary>
    /// Creates the pip list; every member that reads allPips needs this to have run first.
    /// </summary>
    public void Initialise()
    {
        allPips = new List<Pipo>();
    }

    /// <summary>
    /// Empties the list only; the pip objects themselves are left as they are.
    /// </summary>
    public void Clear()
    {
        allPips.Clear();
    }

    public void InitialiseNewGameStart()
    {
        SpawnInitialPips();
    }

    public int NAllPips => allPips.Count;

    public int NWorkableBusyPips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].WorkableAndBusy)
                {
                    res++;
                }
            }
            return res;
        }
    }

    public int NWorkablePips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].IsWorkable())
                {
                    res++;
                }
            }
            return res;
        }
    }

    public int NUnworkableAdultPips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].UnworkableAdult)
                {
                    res++;
                }
            }
            return res;
        }
    }

    /// <summary>
    /// During any turn-passing time this returns the count cached by the last NAlivePips read;
    /// otherwise it recounts, which also refreshes that cache.
    /// </summary>
    public int VillageSize => Game.I.IsAnyPassTurnTime() ? lastTurnVillageSize : NAlivePips;

    /// <summary>
    /// Counts pips that are alive and able to work, and stores the result in lastTurnVillageSize as
    /// a side effect.
    /// </summary>
    public int NAlivePips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].IsAlive && allPips[i].CanWork())
                {
                    res++;
                }
            }
            lastTurnVillageSize = res;
            return res;
        }
    }

    public int NAliveAdultPips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].IsAlive && allPips[i].IsAdult && allPips[i].CanWork())
                {
                    res++;
                }
            }
            return res;
        }
    }

    /// <summary>
    /// Counts pips for which HasAnySpecialState(Alignment.NONE) holds; FindWorkableFreePipCloseTo
    /// treats the same test as not healthy.
    /// </summary>
    public int NAffectedPips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].HasAnySpecialState(Alignment.NONE))
                {
                    res++;
                }
            }
            return res;
        }
    }

    public int NAliveChildrenPips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].IsAlive && allPips[i].IsChild)
                {
                    res++;
                }
            }
            return res;
        }
    }

    /// <summary>
    /// Iterates GetAllPips, which is the live list itself.
    /// </summary>
    public int NAffectedBy(CreatureSpecialStateDefinition cssDef)
    {
        int n = 0;
        foreach (Pipo pipo in GetAllPips())
        {
            if (pipo.HasSpecialState(cssDef))
            {
                n++;
            }
        }
        return n;
    }

    /// <summary>
    /// A pip already in the list is ignored, so adding it twice leaves one entry and unlocks no
    /// hints the second time. When hints are enabled, a pip whose class is not unlocked from start
    /// unlocks the two class hints, and a VIP unlocks the VIP hint.
    /// </summary>
    public void Add(Pipo p)
    {
        if (allPips.Contains(p))
        {
            return;
        }

        allPips.Add(p);

        if(GConfig.I.enableHints)
        {
            if (!p.ClassDefinition.unlockedFromStart)
            {
                Game.I.instructionsHandler.UnlockHint("Classes_intro", silentUnlock: false);
                Game.I.instructionsHandler.UnlockHint("Jobs_classes", silentUnlock: false);
            }

            if (p.IsVip)
            {
                Game.I.instructionsHandler.UnlockHint("Vips", silentUnlock: false);
            }
        }
    }

    public void Remove(Pipo p)
    {
        allPips.Remove(p);
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries that are still to be checked.
    /// </summary>
    public void CleanupPipList()
    {
        for (int i = allPips.Count - 1; i >= 0; i--)
        {
            if (allPips[i] == null)
            {
                Debug.LogError("Null Pip in pips list! Removing it.");
                allPips.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Returns the live list, not a copy; adding or removing pips while a caller enumerates it
    /// disturbs that enumeration.
    /// </summary>
    public List<Pipo> GetAllPips() => allPips;

    /// <summary>
    /// Filters with LWhere; GetAllAlivePips_NoAlloc gives the same set in a reused list.
    /// </summary>
    public List<Pipo> GetAllAlivePips()
    {
        return allPips.LWhere(p => p.IsAlive);
    }

    List<Pipo> allAlivePips_Cache = new List<Pipo>();
    /// <summary>
    /// Refills and returns the same list object on every call, so a result held from an earlier
    /// call is replaced by this one; GetAllHungryPips iterates it as well.
    /// </summary>
    public List<Pipo> GetAllAlivePips_NoAlloc()
    {
        allAlivePips_Cache.Clear();
        foreach (Pipo pipo in allPips)
        {
            if (pipo.IsAlive)
            {
                allAlivePips_Cache.Add(pipo);
            }
        }
        return allAlivePips_Cache;
    }



    public List<Pipo> GetAllDeadPips(DeathType deathType = DeathType.Death)
    {
        return allPips.LWhere(p => p.IsDead(deathType));
    }
    /// <summary>
    /// Lazy: the shared alive cache is filled on first enumeration and pips are yielded one by one,
    /// so food assignment is checked as each pip is reached, not when the method is called.
    /// </summary>
    public IEnumerable<Pipo> GetAllHungryPips()
    {
        List<Pipo> alivePips = GetAllAlivePips_NoAlloc();
        for (int iPip = 0; iPip < alivePips.Count; iPip++)
        {
            Pipo pipo = alivePips[iPip];
            if (!Game.I.buildingsHandler.HasFoodAssigned(pipo))
            {
                yield return pipo;
            }
        }
    }
    public List<Pipo> GetAllWorkablePips()
    {
        return allPips.LWhere(p => p.IsWorkable());
    }

    public List<Pipo> GetAllSelectablePipsForEvents(bool canTargetStuck = false)
    {
        return allPips.LWhere(p => p.CanParticipateInEvents(canTargetStuck));
    }

    public int NWorkableFreePips
    {
        get
        {
            int res = 0;
            for (int i = 0; i < allPips.Count; i++)
            {
                if (allPips[i].IsWorkableAndFree())
                {
                    res++;
                }
            }
            return res;
        }
    }

    public int NWorkableFreePipsOfClass(ClassDefinition classDefinition)
    {
        int res = 0;
        for (int i = 0; i < allPips.Count; i++)
        {
            Pipo p = allPips[i];
            if (p.MatchesClass(classDefinition) &&
                p.IsWorkableAndFree())
            {
                res++;
            }
        }
        return res;
    }

    public int NWorkableFreePipsForAction(Building b, WorkAction action, int param)
    {
        int n = 0;
        for (int i = 0; i < allPips.Count; i++)
        {
            Pipo pipo = allPips[i];
            if (IsWorkableFreePip(pipo, b, action, param))
            {
                n++;
            }
        }
        return n;
    }

    /// <summary>
    /// Shared by AllWorkableFreePips, GetAllWorkableBusyPips and GetAllUnworkableAdultPips; a
    /// result from one of them is overwritten by a call to any of the others.
    /// </summary>
    List<Pipo> pipsListCache = new List<Pipo>();
    public List<Pipo> AllWorkableFreePips
    {
        get
        {
            pipsListCache.Clear();
            foreach (Pipo pipo in allPips)
            {
                if (pipo.IsWorkableAndFree())
                {
                    pipsListCache.Add(pipo);
                }
            }
            return pipsListCache;
        }
    }

    /// <summary>
    /// Lazy iterator over the live list; the free and handyman tests run as each pip is reached.
    /// </summary>
    public IEnumerable<Pipo> GetAllWorkableFreeHandymans()
    {
        for (int i = 0; i < allPips.Count; i++)
        {
            Pipo pipo = allPips[i];
            if (pipo.IsWorkableAndFree() && pipo.CanWorkAsHandyman)
            {
                yield return pipo;
            }
        }
    }

    public List<Pipo> GetAllWorkableBusyPips()
    {
        pipsListCache.Clear();
        foreach (Pipo pipo in allPips)
        {
            if (pipo.WorkableAndBusy)
            {
                pipsListCache.Add(pipo);
            }
        }
        return pipsListCache;
    }

    public List<Pipo> GetAllUnworkableAdultPips()
    {
        pipsListCache.Clear();
        foreach (Pipo pipo in allPips)
        {
            if (pipo.UnworkableAdult)
            {
                pipsListCache.Add(pipo);
            }
        }
        return pipsListCache;
    }

    /// <summary>
    /// Reused by GetAllAliveAdultPips, with the same alive, adult and able-to-work test as
    /// NAliveAdultPips.
    /// </summary>
    List<Pipo> GetAllAliveAdultPips_CACHE = new List<Pipo>();
    public List<Pipo> GetAllAliveAdultPips()
    {
        GetAllAliveAdultPips_CACHE.Clear();
        foreach (Pipo pipo in allPips)
        {
            if (pipo.IsAdult && pipo.IsAlive && pipo.CanWork())
            {
                GetAllAliveAdultPips_CACHE.Add(pipo);
            }
        }
        return GetAllAliveAdultPips_CACHE;
    }

    public Pipo GetFirstPip()
    {
        if (allPips.Count > 0)
        {
            return allPips[0];
        }
        else return null;
    }

    public Pipo GetRandomPip()
    {
        if (allPips.Count == 0)
        {
            return null;
        }
        else
        {
            return RandomUtilities.ChooseOne(allPips);
        }
    }

    public List<Pipo> GetRandomDeadWorkers(int n, DeathType deathType)
    {
        return SelectRandomPips(n, GetAllDeadPips(deathType));
    }

    /// <summary>
    /// With fewer than n pips in the source, a copy of the whole source is returned. Otherwise n
    /// entries are drawn from a working copy, each chosen one removed so no entry is drawn twice
    /// and the source is left unchanged; for example n = 2 from five pips yields two entries. An n
    /// of zero or less yields an empty list.
    /// </summary>
    public List<Pipo> SelectRandomPips(int n, List<Pipo> sourceList)
    {
        if (sourceList.Count < n)
        {
            return new List<Pipo>(sourceList);
        }
        else
        {
            List<Pipo> res = new List<Pipo>();
            List<Pipo> copy = new List<Pipo>(sourceList);
            for (int i = 0; i < n; i++)
            {
                Pipo chosen = RandomUtilities.ChooseOne(copy);
                res.Add(chosen);
                copy.Remove(chosen);
            }
            return res;
        }
    }

    public bool HasAtLeastNDeadPips(int n, DeathType deathType)
    {
        return GetAllDeadPips(deathType).Count >= n;
    }

    /// <summary>
    /// Also true when the list is empty.
    /// </summary>
    public bool HasNoAlivePips()
    {
        return !allPips.Any(p => p.IsAlive);
    }

    /// <summary>
    /// Without a forced job this is a plain workable count; with one, only workable pips whose
    /// jobDefinition is exactly that job count, so n = 2 with one matching builder among five
    /// workable pips gives false.
    /// </summary>
    public bool HasAtLeastNWorkers(int n, JobDefinition forcedJob = null)
    {
        if (forcedJob == null)
        {
            return NWorkablePips >= n;
        }
        else
        {
            List<Pipo> all = GetAllWorkablePips();
            int matching = 0;
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].jobDefinition == forcedJob)
                {
                    matching++;
                }
            }
            return matching >= n;
        }
    }

    public void KillAllAlivePips()
    {
        // Iterates a snapshot so the loop is unaffected if killing a pip changes allPips.
        List<Pipo> pipsListCopy = new List<Pipo>(allPips);
        for (int i = 0; i < pipsListCopy.Count; i++)
        {
            Pipo pipo = pipsListCopy[i];
            if (pipo.IsAlive)
            {
                pipo.Kill(false, NotificationType.NONE, false, true, DeathType.Death, null, "");
            }
        }
    }
    #endregion



    #region Definition-related Methods

    /// <summary>
    /// Static, filled only by LoadDataCO and null until that coroutine reaches this step; the
    /// getters return the stored list itself, not a copy.
    /// </summary>
    static List<VipDefinition> allVipDefinitions;
    public List<VipDefinition> GetAllVIPDefinitions()
    {
        return allVipDefinitions;
    }

    static List<MorphDefinition> allMorphDefinitions;
    public List<MorphDefinition> GetAllMorphDefinitions()
    {
        return allMorphDefinitions;
    }

    static List<ClassDefinition> allClassDefinitions;
    public List<ClassDefinition> GetAllClassDefinitions()
    {
        return allClassDefinitions;
    }

    static List<RaceDefinition> allRacesDefinitions;
    public List<RaceDefinition> GetAllRaceDefinitions()
    {
        return allRacesDefinitions;
    }
    #endregion

    #region Job Handler API
    /// <summary>
    /// Filled by LoadDataCO in the same way as the other definition lists.
    /// </summary>
    static List<JobDefinition> allJobDefinitions;
    public List<JobDefinition> GetAllJobDefinitions()
    {
        return allJobDefinitions;
    }
    #endregion

    /// <summary>
    /// Linear search returning the first pip with the UID, or null when none matches.
    /// </summary>
    public Pipo GetPipByUID(int UID)
    {
        foreach (Pipo pip in GetAllPips())
        {
            if (pip.UID == UID)
            {
                return pip;
            }
        }
        return null;
    }

    #region Specific Pip handling
    /// <summary>
    /// Only the first StartPipsElderTrait of the elder is used: each of its selections spawns
    /// Number pips with its filters. Without one, the configured starting count is spawned with the
    /// elder's race. In both cases the homeless state that SpawnNewPip sets on in-village pips is
    /// removed right away.
    /// </summary>
    void SpawnInitialPips()
    {
        StartPipsElderTrait trait = Game.I.elderDefinitionHandler.GetTraitsFast<StartPipsElderTrait>().FirstOrDefault() as StartPipsElderTrait;
        if (trait != null)
        {
            foreach (StartPipSelection pipSelection in trait.StartPipSelections)
            {
                for (int i = 0; i < pipSelection.Number; i++)
                {
                    Pipo pip = SpawnNewPip(pipSelection.Filters);
                    pip.RemoveSpecialState(Game.I.specialStatesHandler.HomelessCSS);
                }
            }
        }
        else
        {
            int nPips = PConfig.I.StartingPipsNum.Get();
            for (int i = 0; i < nPips; i++)
            {
                Pipo pip = SpawnNewPip(true);
                pip.RemoveSpecialState(Game.I.specialStatesHandler.HomelessCSS);
            }
        }
    }

    /// <summary>
    /// The race and child flag go to the base spawn; then only the first non-null of VIP, race,
    /// morph, job and class is applied, in that order. The any-race, any-class and any-profession
    /// flags run afterwards and can override that choice. A random profession is drawn only from
    /// unlocked non-VIP professions whose class is a base class.
    /// </summary>
    public Pipo SpawnNewPip(PipSelectionFilters filters)
    {
        Pipo pip = SpawnNewPip(filters.raceDefinition, filters.isChild, false);
        if (filters.vipDefinition.NotNull())
        {
            pip.SetVIP(filters.vipDefinition);
        }
        else if (filters.raceDefinition.NotNull())
        {
            pip.SetRace(filters.raceDefinition);
        }
        else if (filters.morphDefinition.NotNull())
        {
            pip.SetMorphed(filters.morphDefinition);
        }
        else if (filters.jobDefinition.NotNull())
        {
            pip.SetJob(filters.jobDefinition, false, false);
        }
        else if (filters.classDefinition.NotNull())
        {
            pip.SetClass(filters.classDefinition, null);
        }

        if (filters.anyRace)
        {
            RaceDefinition randomRace = RandomUtilities.ChooseOne(DefinitionsHelper.GetAllDefinitions<RaceDefinition>(false));
            pip.SetRace(randomRace);
        }

        if (filters.anyClass)
        {
            ClassDefinition randomClass = RandomUtilities.ChooseOne(DefinitionsHelper.GetAllDefinitions<ClassDefinition>(false));
            pip.SetClass(randomClass, null);
        }
        
        if (filters.anyProfession)
        {
            List<JobDefinition> allDefinitions = DefinitionsHelper.GetAllDefinitions<JobDefinition>(false);
            List<JobDefinition> possibleJobs = new List<JobDefinition>();
            foreach (JobDefinition job in allDefinitions)
            {
                if (job.IsProfession_NoVips && job.IsUnlocked() && job.ClassDefinition.IsBaseClass)
                {
                    possibleJobs.Add(job);
                }
            }

            JobDefinition randomJob = RandomUtilities.ChooseOne(possibleJobs);
            pip.SetJob(randomJob, false, false);
        }
        
        return pip;
    }
    /// <summary>
    /// Passes the current elder's forced race, or null when useElderRace is false.
    /// </summary>
    public Pipo SpawnNewPip(bool useElderRace = true)
    {
        RaceDefinition randomRace = null;
        if (useElderRace)
        {
            randomRace = Game.I.elderDefinitionHandler.GetCurrentElderDefinition().forcedRace;
        }
        return SpawnNewPip(randomRace);
    }

    /// <summary>
    /// Spawns the "Pip" creature definition, or its child definition for children, then sets the
    /// race and calls SetClass(null). Only pips spawned in the village are set homeless, and
    /// spawning a child unlocks the Children hint.
    /// </summary>
    public Pipo SpawnNewPip(RaceDefinition raceDef, bool child = false, bool offVillage = false)
    {
        CreatureDefinition pipDef = Game.I.creaturesHandler.GetDefinitionByName("Pip");
        if (child)
        {
            pipDef = pipDef.childDefinition;
        }

        Pipo pipo = (Pipo)Game.I.creaturesHandler.SpawnCreature(pipDef, offVillage);
        pipo.SetRace(raceDef);
        pipo.SetClass(null);

        if (!offVillage) // only homeless
        {                // not home isn't ready yet
            pipo.SetAsHomeless();
        }

        if (child)
        {
            Game.I.instructionsHandler.UnlockHint("Children");
        }

        return pipo;
    }

    /// <summary>
    /// Does anything only while CheatSpawnPips is on. It hides UI when auto-hide is off. Right
    /// click sends one pip, the first flagged DEBUG_MOVEMENT or else the first pip, to the building
    /// nearest the cursor. Middle click makes the camera follow the elder and passes the cursor
    /// point to TestMiniAnimWaypoint. Keypad 8 gives every pip one random VIP, and keypad 9 gives
    /// one random pip a random morph.
    /// </summary>
    public void CheatMode()
    {
        if (TConfig.I.CheatSpawnPips)
        {
            if (!DConfig.I.autoHideAllUI)
            {
                DConfig.I.HideUIForGIFs();
            }

            if (Input.GetMouseButtonDown(1))
            {
                Vector3 pos = Game.I.MainCamera.ScreenToWorldPoint(Input.mousePosition);
                Debug.Log("MOVING 1 PIP");
                

                Pipo pipWithFlag = GetAllPips().FirstOrDefault(x => x.DEBUG_MOVEMENT);
                if (pipWithFlag.IsNull())
                {
                    pipWithFlag = GetAllPips().FirstOrDefault();
                }
                pipWithFlag.DEBUG_MOVEMENT = true;
                Building closestBulding = Game.I.buildingsHandler.currentBuildings.MinBy(x => Vector2.Distance(x.transform.position, pos));
                pipWithFlag.Do_TravelTowardsTransform(closestBulding.transform, PipSpeedChoice.NONE);
            }

            if (Input.GetMouseButtonDown(2))
            {
                Debug.Log("MOVING ALL PIPS TOGETHER");
                Game.I.cameraZoomer.ZoomFollow(Game.I.elder.transform);
                Vector3 pos = Game.I.MainCamera.ScreenToWorldPoint(Input.mousePosition);
                TConfig.I.TestMiniAnimWaypoint(pos);
            }

            if (Input.GetKeyDown(KeyCode.Keypad8))
            {
                VipDefinition vipDef = RandomUtilities.ChooseOne(GetAllVIPDefinitions(), false);
                GetAllPips().ForEach(p => p.SetVIP(vipDef));
                Debug.Log("SETTING VIP " + vipDef.name);
            }

            if (Input.GetKeyDown(KeyCode.Keypad9))
            {
                MorphDefinition morphDef = RandomUtilities.ChooseOne(GetAllMorphDefinitions(), false);
                RandomUtilities.ChooseOne(GetAllPips(), false).SetMorphed(morphDef);
                Debug.Log("SETTING MORPH " + morphDef.name);
            }
        }
    }

    /// <summary>
    /// A single comparer shared through a static target, so setting targetPosition changes every
    /// sort that uses it.
    /// </summary>
    public static PipDistanceCompararer DistanceCompararer = new PipDistanceCompararer();
    public class PipDistanceCompararer : IComparer<Pipo>
    {
        public static Vector3 targetPosition;
        public int Compare(Pipo x, Pipo y)
        {
            float distance1 = x.tr.position.DistanceSquared2D(targetPosition);
            float distance2 = y.tr.position.DistanceSquared2D(targetPosition);
            // Squared 2D distances are scaled by 10000 before the int cast, so 0.5 against 0.3
            // gives 2000, while values less than 0.0001 apart give 0 and compare as equal.
            return (int)(distance1 * 10000.0f - distance2 * 10000.0f);
        }
    }
    /// <summary>
    /// Static working list reused on every call to FindWorkableFreePipCloseTo.
    /// </summary>
    public static List<Pipo> orderedFor_FindWorkableFreePipCloseTo = new List<Pipo>();

    /// <summary>
    /// Copies the eligible free pips for the action, sorts them nearest first, then returns the
    /// nearest of the best group found. For cure actions, when self-curing is allowed, a
    /// force-picked pip comes first. The other groups, in order, are non-professional non-VIP pips
    /// without special states, non-professional non-VIP pips, pips without special states, then any
    /// pip. Returns null when none are eligible.
    /// </summary>
    public Pipo FindWorkableFreePipCloseTo(Vector3 targetPosition, Building building, ActionAssignment actionAssignment, bool taking = false)
    {
        List<Pipo> pips = GetWorkableFreePips( building, actionAssignment.Action, actionAssignment.Param, taking);

        orderedFor_FindWorkableFreePipCloseTo.Clear();
        orderedFor_FindWorkableFreePipCloseTo.AddRange(pips);
        PipDistanceCompararer.targetPosition = targetPosition;
        orderedFor_FindWorkableFreePipCloseTo.Sort(DistanceCompararer);

        if (Action_CureCSS.ALLOW_PIPS_TO_CURE_THEMSELVES && actionAssignment.Action == WorkAction.CureCSS)
        {
            foreach (var pip in orderedFor_FindWorkableFreePipCloseTo)
            {
                if (pip.ForcePickingForWork)
                {
					// Clearing the flag consumes it, so the same pip is not forced on the next
					// pick.
					pip.ForcePickingForWork = false;
                    return pip;
                }
            }
        }

        // First pass, get pips that are not professional, not vip and healthy
        foreach (Pipo pip in orderedFor_FindWorkableFreePipCloseTo)
        {
            if (pip.IsNotProfessional && !pip.IsVip && !pip.HasAnySpecialState(Alignment.NONE))
            {
                return pip;
            }
        }

        // Second pass, get non professional
        foreach (Pipo pip in orderedFor_FindWorkableFreePipCloseTo)
        {
            if (pip.IsNotProfessional && !pip.IsVip)
            {
                return pip;
            }
        }

        // Third pass, get workable healthy
        foreach (Pipo pip in orderedFor_FindWorkableFreePipCloseTo)
        {
            if (!pip.HasAnySpecialState(Alignment.NONE))
            {
                return pip;
            }
        }

        // Any, even affected pip
        foreach (Pipo pip in orderedFor_FindWorkableFreePipCloseTo)
        {
            // The first remaining entry is the nearest eligible pip.
            return pip;
        }
        return null;
    }

    /// <summary>
    /// Static and returned as is, so the next call overwrites the result;
    /// FindWorkableFreePipCloseTo copies it before sorting.
    /// </summary>
    public static List<Pipo> GetWorkableFreePips_cache = new List<Pipo>();
    public List<Pipo> GetWorkableFreePips(Building b, WorkAction action, int param = 0, bool taking = false)
    {
        GetWorkableFreePips_cache.Clear();
        foreach (Pipo pip in allPips)
        {
            if (IsWorkableFreePip(pip, b, action, param, taking))
            {
                GetWorkableFreePips_cache.Add(pip);
            }
        }
        return GetWorkableFreePips_cache;
    }

    /// <summary>
    /// Same filter written into a caller-supplied list, which is cleared first, for results that
    /// must outlive the next call.
    /// </summary>
    public List<Pipo> GetWorkableFreePips(List<Pipo> cache, Building b, WorkAction action, int param = 0, bool taking = false)
    {
        cache.Clear();
        foreach (Pipo pip in allPips)
        {
            if (IsWorkableFreePip(pip, b, action, param, taking))
            {
                cache.Add(pip);
            }
        }
        return cache;
    }

    /// <summary>
    /// A force-picked pip passes before any other check. A pip marked TempNotPickableForWork, or
    /// one the building rejects, fails. For cure actions with self-curing allowed, a pip able to
    /// cure itself from the state whose ID is param is accepted if free; when taking, it is
    /// rejected unless it is already among currentPatients. Every other case falls to the general
    /// workable-and-free test for the action.
    /// </summary>
    public bool IsWorkableFreePip(Pipo pipo, Building b, WorkAction action, int param = 0, bool taking = false)
    {
        if (pipo.ForcePickingForWork) return true;

        if (pipo.TempNotPickableForWork)
        {
            return false;
        }
        if (!b.CanWorkHere(pipo, action, param))
        {
            return false;
        }

        if (Action_CureCSS.ALLOW_PIPS_TO_CURE_THEMSELVES && action == WorkAction.CureCSS)
        {
            var curerName = Game.I.specialStatesHandler.GetCSSByDefID(param);
            if (pipo.CanCureHimselfFrom(curerName))
            {
                if ((taking) && !pipo.ForcePickingForWork && !Action_CureCSS.currentPatients.Contains(pipo))
                {
                    return false;
                }
                if (pipo.Free)
                {
                    return true;
                }
            }
        }


        if (!pipo.IsWorkableAndFree(action))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same gate as IsWorkableFreePip without the free and self-cure checks, with the workable test
    /// made before the building test.
    /// </summary>
    public bool IsWorkablePip(Pipo pipo, Building b, WorkAction action, int param = 0)
    {
        if (pipo.ForcePickingForWork) return true;

        if (pipo.TempNotPickableForWork)
        {
            return false;
        }
        if (!pipo.IsWorkable(action))
        {
            return false;
        }
        if (!b.CanWorkHere(pipo, action, param))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both out flags start false. Elder buildings depend only on the elder being workable and
    /// free, and workersAreOccupied turns true when it is not. Other buildings succeed when at
    /// least NeededWorkersFor free pips pass the filter.
    /// </summary>
    public bool HasWorkableFreeFor(Building b, WorkAction action, int param, out bool noWorkerAtAll, out bool workersAreOccupied, bool pop = false)
    {
        noWorkerAtAll = false;
        workersAreOccupied = false;
        if (b.definition.IsForElder())
        {
            if (EH.If(!Game.I.elder.IsWorkableAndFree(), "noelder", pop))
            {
                workersAreOccupied = true;
                return false;
            }
            return true;
        }
        else
        {
            int needed = b.NeededWorkersFor(action, param);
            // Skips the pip scan when the action needs no workers.
            if (needed == 0) return true;

            int workersFound = GetWorkableFreePips(b, action, param).Count;
            return workersFound >= needed;
        }
    }

    /// <summary>
    /// Same test as GetAllWorkableFreeHandymans, reduced to whether any pip matches.
    /// </summary>
    public bool HasWorkableFreeHandyman()
    {
        int n = 0;
        for (int i = 0; i < allPips.Count; i++)
        {
            Pipo pip = allPips[i];
            if (pip.IsWorkableAndFree() && pip.CanWorkAsHandyman)
            {
                n++;
            }
        }
        return n > 0;
    }

    /// <summary>
    /// Takes pips that can walk, or every pip when none can, and returns the one at index
    /// talkingSeq clamped to the last; talkingSeq 5 with three candidates gives index 2. Returns
    /// null when there are no pips at all.
    /// </summary>
    public Pipo GetPipForCutscene(int talkingSeq)
    {
        List<Pipo> selectable = PipsForCutscene();
        if (selectable.Count == 0)
        {
            Debug.LogError("Zero selectable pips for cutscene! Fallback to all!");
            selectable = allPips;
        }

        if(selectable.Count == 0)
        {
            Debug.LogError("No pip could be found for cutscene, at all!");
            return null;
        }

        int toTake = Mathf.Min(talkingSeq, selectable.Count - 1);
        return selectable[toTake];
    }

    public List<Pipo> PipsForCutscene()
    {
        return allPips.LWhere(x => x.CanWalk);
    }
    #endregion

    #region Data Loading
    /// <summary>
    /// Loads each definition kind in turn and stores the list that each loader leaves in its
    /// Pointer's reference, once that loader has finished. The definition getters and cheat keys
    /// read these lists.
    /// </summary>
    public static IEnumerator LoadDataCO()
    {
        Pointer<List<MorphDefinition>> ptrMorph = new Pointer<List<MorphDefinition>>();
        yield return DataLoader.LoadAllMorphDefinitionsCO(ptrMorph);
        allMorphDefinitions = ptrMorph.reference;

        Pointer<List<JobDefinition>> ptrJob = new Pointer<List<JobDefinition>>();
        yield return DataLoader.LoadAllJobDefinitionsCO(ptrJob);
        allJobDefinitions = ptrJob.reference;

        Pointer<List<VipDefinition>> ptrVIP = new Pointer<List<VipDefinition>>();
        yield return DataLoader.LoadAllVIPDefinitionsCO(ptrVIP);
        allVipDefinitions = ptrVIP.reference;

        Pointer<List<ClassDefinition>> ptrClass = new Pointer<List<ClassDefinition>>();
        yield return DataLoader.LoadAllClassDefinitionsCO(ptrClass);
        allClassDefinitions = ptrClass.reference;

        Pointer<List<RaceDefinition>> ptrRace = new Pointer<List<RaceDefinition>>();
        yield return DataLoader.LoadAllRaceDefinitionsCO(ptrRace);
        allRacesDefinitions = ptrRace.reference;
    }
    #endregion
}
