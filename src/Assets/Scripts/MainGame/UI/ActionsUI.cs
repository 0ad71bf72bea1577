/*
 * Drives one of two side panels of statistics, chosen by IsLeft. The right panel shows pip
 * counters and tabs counting special states, VIPs, races, professions, classes and animals; the
 * left panel shows tabs for food and buildings. InitialiseCO builds a CountFilter list for each
 * tab from the game definitions and hands it to that tab's ActionsDictUI, yielding between tabs,
 * then calls base.Initialise. After that, the Set* methods push counter values, RefreshCounts
 * re-evaluates the tabs of this side, and Clear empties them. Clicking a counter or calling a
 * Pulse* method runs PulseUtilities.PulseCycling over the matching creatures, and every one of
 * these calls shares zoomIndex.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionsUI : HidingMenuHandler, IClearable
{
	/// <summary>
	/// Only Enter and Exit read these three values, and only when autoAnimate is set: hoverOnSize
	/// and hoverOffSize become the horizontal width, and shownDelta becomes the shown delta on
	/// Enter.
	/// </summary>
	public int shownDelta = 20;
	public int hoverOnSize = 110;
	public int hoverOffSize = 60;
	[HeaderAttribute("Animation")]
	public bool autoAnimate;

	/// <summary>
	/// Single counters used by the right panel; each gets a click handler and a tooltip key in
	/// InitialiseCO, and its value is set by the matching Set* method.
	/// </summary>
	public ActionsUISingle totalPipsUI;
	public ActionsUISingle workablePipsUI;
    public ActionsUISingle availablePipsUI;
    public ActionsUISingle busyPipsUI;
    public ActionsUISingle childrenPips;
    public ActionsUISingle elderPipsUI;
    public ActionsUISingle unworkablePipsUI;
    public ActionsUISingle ssAffectedPipsUI;

    /// <summary>
    /// Tabs of the right panel, from pipsSSDict to creaturesDict; Clear, InitialiseCO and
    /// RefreshCounts use them only when IsLeft is false.
    /// </summary>
    public ActionsDictUI pipsSSDict;
    public ActionsDictUI racesDict;
	public ActionsDictUI vipsDict;
	public ActionsDictUI miscDict;
	public ActionsDictUI professionsDict;
	public ActionsDictUI professionsBourgeoiseDict;
	public ActionsDictUI classesDict;
	public ActionsDictUI creaturesDict;
	/// <summary>
	/// Tabs of the left panel, from foodDict to buildingsDict, used only when IsLeft is true.
	/// </summary>
	public ActionsDictUI foodDict;
	public ActionsDictUI buildingSSDict;
	public ActionsDictUI buildingsDict;
	/// <summary>
	/// Selects which set of fields this instance initialises, refreshes and clears; the other
	/// side's fields are not touched.
	/// </summary>
	public bool IsLeft;

	/// <summary>
	/// Filled on the first SetTotal call with the "Overcrowding" mechanic definition, and reused
	/// after that.
	/// </summary>
	private Ref<MechanicDefinition> overpipMechanicDefRef;
	public ActionsUISingle overpipulationUI;

	/// <summary>
	/// Empties only the tabs that belong to this side, the same split that RefreshCounts uses.
	/// </summary>
	public void Clear()
	{
		if (!IsLeft)
		{
			pipsSSDict.Clear();
			racesDict.Clear();
			vipsDict.Clear();
			miscDict.Clear();
			professionsDict.Clear();
			professionsBourgeoiseDict.Clear();
			classesDict.Clear();
			creaturesDict.Clear();
		}
		else
		{
			foodDict.Clear();
			buildingSSDict.Clear();
			buildingsDict.Clear();
		}
	}

	public IEnumerator InitialiseCO()
	{
		//Common elements
		//---------------
		if (!IsLeft)	//Right one
		{
			//Position of UI
			InitIdlePosition(GetAnchoredPos());
			// Mirrors the left panel's call: here the offset is +300 on x, and there it is -300 on
			// x.
			SetPositionDeltas(Vector3.left * -300f, Vector3.zero, Vector3.left * 1f);
			SetShownDelta(0f);	//Anchored always

			// Busy, children and unworkable are wrapped in delegates because their Pulse methods
			// take optional parameters, so the method group cannot bind to the click event
			// directly.
			totalPipsUI.OnClick += Pulse_Total;
			totalPipsUI.GetOrAddComponent<OhTooltip>().key = "title_piprecap";
			workablePipsUI.OnClick += Pulse_Workable;
			workablePipsUI.GetOrAddComponent<OhTooltip>().key = "pips_workable";
			availablePipsUI.OnClick += Pulse_Available;
			availablePipsUI.GetOrAddComponent<OhTooltip>().key = "pips_available";
			busyPipsUI.OnClick += delegate { Pulse_Busy(); };
			busyPipsUI.GetOrAddComponent<OhTooltip>().key = "pips_busy";
			childrenPips.OnClick += delegate { Pulse_Children(); };
			childrenPips.GetOrAddComponent<OhTooltip>().key = "pips_children";
            elderPipsUI.OnClick += Pulse_Elder;
            elderPipsUI.GetOrAddComponent<OhTooltip>().key = "pips_elder";
			unworkablePipsUI.OnClick += delegate { Pulse_Unworkable(); };
			unworkablePipsUI.GetOrAddComponent<OhTooltip>().key = "pips_unworkable";
			ssAffectedPipsUI.OnClick += Pulse_AllSSAffected;
			ssAffectedPipsUI.GetOrAddComponent<OhTooltip>().key = "pips_ssaffected";

			//Total pips
			List<CountFilter> miscFilters = new List<CountFilter>();

			// Each lambda casts the counted object to Creature. Children and adults both exclude
			// the dead, while the dead count is split into real deaths and disappearances.
			CountFilter childrenFilter = new CountFilter
			{
				icon = SpritesHandler.Instance.pipChildIcon,
				key = "pips_children",
				filter = p => (p as Creature).IsChild && !(p as Creature).IsDead(),
			};
			miscFilters.Add(childrenFilter);

			CountFilter totalPipsFilter = new CountFilter
			{
				icon = SpritesHandler.Instance.pipAdultIcon,
				key = "pips_total",
				filter = p => (p as Creature).IsAdult && !(p as Creature).IsDead(),
			};
			miscFilters.Add(totalPipsFilter);

			CountFilter deadFilter = new CountFilter
			{
				icon = SpritesHandler.Instance.pipDeadIcon,
				key = "pips_dead",
				filter = p => (p as Creature).IsDead(DeathType.Death),
			};
			miscFilters.Add(deadFilter);

			// The only misc entry with canPulse turned off.
			CountFilter disappearFilter = new CountFilter
			{
				canPulse = false,
				icon = SpritesHandler.Instance.pipDisappearIcon,
				key = "pips_disappear",
				filter = p => (p as Creature).IsDead(DeathType.Disappear),
			};
			miscFilters.Add(disappearFilter);

			// The food tab is the only one that passes true as the third argument.
			yield return miscDict.InitialiseCO(miscFilters, "pips_tab_misc", false);

			//SSs
			List<CountFilter> ssListFilters = new List<CountFilter>();
			List<CreatureSpecialStateDefinition> oSSDefs = DefinitionsHelper.GetAllDefinitions<CreatureSpecialStateDefinition>();
			foreach (CreatureSpecialStateDefinition oSSDef in oSSDefs)
            {
                CountFilter filter = new CountFilter
                {
                    key = oSSDef.name,
                    def = oSSDef
                };
                // Each filter's lambda captures the definition of its own iteration.
                CreatureSpecialStateDefinition entryDef = oSSDef;
                // Living status is tested before the state, so the tab counts only living pips
                // that have the state.
                filter.filter = p => ((Pipo)p).IsAlive &&	//Important check!
                                ((Creature)p).HasSpecialState(entryDef);
                ssListFilters.Add(filter);
			}
			yield return pipsSSDict.InitialiseCO(ssListFilters, "pips_tab_ss", false);

			//VIP
			List<CountFilter> vipFilters = new List<CountFilter>();
			List<VipDefinition> vipDefinitions = DefinitionsHelper.GetAllDefinitions<VipDefinition>();
			foreach (VipDefinition vipDef in vipDefinitions)
            {
                CountFilter filter = new CountFilter
                {
                    key = vipDef.name,
                    def = vipDef
                };
                VipDefinition entryDef = vipDef;
                filter.filter = p => ((Pipo)p).IsAlive &&	//Important check!
                                ((Pipo)p).VipDefinition == entryDef;
                vipFilters.Add(filter);
            }
			yield return vipsDict.InitialiseCO(vipFilters, "pips_tab_vips", false);
 
			//Races
			List<CountFilter> racesFilters = new List<CountFilter>();
			List<RaceDefinition> racesDefinitions = DefinitionsHelper.GetAllDefinitions<RaceDefinition>();
			foreach (RaceDefinition raceDef in racesDefinitions)
            {
                CountFilter filter = new CountFilter
                {
                    key = raceDef.name,
                    def = raceDef
                };
                RaceDefinition entryDef = raceDef;
                filter.filter = p => ((Pipo)p).IsAlive &&	//Important check!
                                ((Pipo)p).RaceDefinition == entryDef;
                racesFilters.Add(filter);
            }
			yield return racesDict.InitialiseCO(racesFilters, "pips_tab_races", false);

			//Professions and classes
			//-----------------------
			//Professions
			List<CountFilter> professionFilters = new List<CountFilter>();
			JobDefinition handymanJobDefinition = Game.I.pipsHandler.handymanJobDefinition;
			// Handyman is added by hand and goes first. It counts living adult non-VIP pips that
			// can work as handymen and have no profession, because the job loop below only takes
			// profession jobs.
			CountFilter handymanFilter = new CountFilter
			{
				key = handymanJobDefinition.name,
				def = handymanJobDefinition,
				filter = p => ((Pipo)p).CanWorkAsHandyman && ((Pipo)p).IsNotProfessional && !((Creature)p).IsDead() && !((Pipo)p).IsChild && !((Pipo)p).IsVip,
			};
			professionFilters.Add(handymanFilter);

			List<JobDefinition> jDefintions = DefinitionsHelper.GetAllDefinitions<JobDefinition>();
			foreach (JobDefinition jDef in jDefintions)
            {
                // Tier 1 takes profession jobs that belong to a base class. The tier 2 loop takes
                // profession or ClassIdle jobs of non-base classes, so a ClassIdle job of a base
                // class appears in neither tab.
                if (jDef.IsProfession_NoVips && jDef.ClassDefinition.IsBaseClass)
                {
                    CountFilter filter = new CountFilter
                    {
                        key = jDef.name,
                        def = jDef,
                    };
                    JobDefinition entryDef = jDef;
                    filter.filter = p => ((Pipo)p).IsAlive &&	//Important check!
                                    ((Pipo)p).jobDefinition == entryDef;
                    professionFilters.Add(filter);
                }
            }
			yield return professionsDict.InitialiseCO(professionFilters, "pips_tab_professions", false);

			//Professions tier 2
			List<CountFilter> professionsBourgeoiseFilteres = new List<CountFilter>();
			foreach (JobDefinition jDef in jDefintions)
            {
                if (jDef.IsProfession_NoVips || jDef.jobDefType == JobDefinition.JobDefinitionType.ClassIdle)
                {
                    if (!jDef.ClassDefinition.IsBaseClass)
                    {
                        CountFilter filter = new CountFilter
                        {
                            key = jDef.name,
                            def = jDef,
                        };
                        JobDefinition entryDef = jDef;
                        filter.filter = p => ((Pipo)p).IsAlive &&    //Important check!
                                        ((Pipo)p).jobDefinition == entryDef;
                        professionsBourgeoiseFilteres.Add(filter);
                    }
                }
            }
			yield return professionsBourgeoiseDict.InitialiseCO(professionsBourgeoiseFilteres, "pips_tab_professions_tier2", false);

			//Classes
			List<CountFilter> classesFilters = new List<CountFilter>();
			List<ClassDefinition> cDefinitions = DefinitionsHelper.GetAllDefinitions<ClassDefinition>();
			foreach (ClassDefinition cDef in cDefinitions)
            {
                CountFilter filter = new CountFilter
                {
                    key = cDef.name,
                    def = cDef
                };
                ClassDefinition entryDef = cDef;
                // Class membership is decided by Pipo.MatchesClass, not by comparing the job's
                // class directly.
                filter.filter = p => ((Pipo)p).IsAlive &&	//Important check!
                                ((Pipo)p).MatchesClass(entryDef);
                classesFilters.Add(filter);
            }
            yield return classesDict.InitialiseCO(classesFilters, "pips_tab_classes", false);

			//Creatures
			//---------
			//-		ORDER IS IMPORTANT HERE, SO WE KEEP IT STORED IN THE LIST, NOT THE DICT!
			List<CountFilter> creatureFilters = new List<CountFilter>();
			List<CreatureDefinition> creaturesDefinitions = DefinitionsHelper.GetAllDefinitions<CreatureDefinition>();
            foreach (CreatureDefinition creatureDef in creaturesDefinitions)
            {
                // Keeps one entry per animal subtype: a definition is skipped when an existing
                // entry already matches its subtype. For example, if a young and an adult
                // definition share a subtype, whichever comes first creates the single entry.
                if (creatureDef.isAnimal &&
                    !creatureFilters.Any(x => creatureDef.MatchesAnimalSubtype(x.def as CreatureDefinition)))
                {
                    // The entry represents the subtype through its adult definition when there is
                    // one, and the key and icon data come from that definition.
                    CreatureDefinition defRepresentative = creatureDef.adultDefinition != null ? creatureDef.adultDefinition : creatureDef;
                    CountFilter filter = new CountFilter
                    {
                        key = defRepresentative.name,
                        def = defRepresentative,
                    };
                    // Counts any creature whose definition matches the subtype, so young and adult
                    // animals fall under the same entry.
                    filter.filter = c => defRepresentative.MatchesAnimalSubtype(((Creature)c).definition);

                    creatureFilters.Add(filter);
                }
            }
			yield return creaturesDict.InitialiseCO(creatureFilters, "pips_tab_creatures", false);
			// Only the creatures and misc tabs of this side are marked as having data here.
			creaturesDict.SetDataAvailable();

			miscDict.SetDataAvailable();
		}
		//Food and buildings
		//------------------
		else	//Left one
		{
			//Position of UI
			InitIdlePosition(GetAnchoredPos());
			SetPositionDeltas(Vector3.right * -300f, Vector3.zero, Vector3.right * 1f);
			SetShownDelta(0f);  //Anchored always

			//FOOD

			//Filter
			List<CountFilter> foodFilters = new List<CountFilter>();

			// One food entry for each resource definition. Whether an entry is visible is decided
			// later by showCheck, not here.
			List<ResourceType> allResources = DefinitionsHelper.GetAllDefinitions<ResourceType>();

			for (int i = 0; i < allResources.Count; i++)
            {
				ResourceType resrcDef = allResources[i];
				CountFilter filter = new CountFilter
				{
					key = resrcDef.name,
					def = resrcDef			//Set def ONLY if we want to use custom ActionsDictUI.UI function
				};
				ResourceType entryDef = resrcDef;
				//Fast count
				filter.fastCount = () => Game.I.buildingsHandler.FoodCostFor(entryDef);
				filter.showCheck = () =>
				{
					// Reads the definition back from filter.def, which holds the same resource as
					// entryDef. The no-food resource is always shown; any other resource is shown
					// only if it has been seen this game and is pip food.
					ResourceType defToCheck = filter.def as ResourceType;
					//Always show no-food with trait
					if (defToCheck.ID == Game.I.resourcesHandler.noFoodResourceType.ID)
                    {
						return true;
                    }
					//Only if it's a fruit
					if (!defToCheck.IsSeenThisGame())
					{
						return false;
					}
					if (defToCheck.IsPipFood())
					{
						return true;
					}

					return false;
				};
				//Slow count
				filter.filter = c =>
				{
					// The slow count tests each creature's assigned food. A creature with no food
					// resolved is counted under no entry.
					ResourceType foodDef = Game.I.buildingsHandler.FoodFor((Creature)c);
					if (ObjectUtils.IsNull(foodDef))
						return false;
					return foodDef.ID == entryDef.ID;
				};

				foodFilters.Add(filter);

			}
			yield return foodDict.InitialiseCO(foodFilters, "pips_tab_food", true);
			// Set after InitialiseCO, so the tab is built first and uses fastCount from then on.
			foodDict.UseFastCount = true;

			//	BUILDINGS
			//	---------
			//	Special buildings
			//	-----------------
			List<CountFilter> bSSFilters = new List<CountFilter>();
			List<BuildingSpecialStateDefinition> bSSDefs = DefinitionsHelper.GetAllDefinitions<BuildingSpecialStateDefinition>();
            for (int i = 0; i < bSSDefs.Count; i++)
            {
				BuildingSpecialStateDefinition ss = bSSDefs[i];
				// Special states flagged skipNotification get no entry.
				if (ss.skipNotification)
					continue;
				CountFilter filter = new CountFilter
				{
					key = ss.name,
					def = ss
				};
				BuildingSpecialStateDefinition entryDef = ss;
				filter.filter = g => ((Building)g).HasSpecialState(entryDef);
				bSSFilters.Add(filter);
			}
			yield return buildingSSDict.InitialiseCO(bSSFilters, "buildings_tab_ss", false);

            //Normal buildings
            //----------------
            {
                List<CountFilter> bTypeFilters = new List<CountFilter>();
                // Walks the BuildingType values 0 through 8, skips UNDEFINED and Special, and
                // expands each remaining type into its BuildingType2 subtypes, with one entry per
                // subtype.
                for (int i = 0; i < 9; i++)
                {
                    BuildingType bType = (BuildingType)i;
                    if (bType == BuildingType.UNDEFINED || bType == BuildingType.Special)
                    {
                        continue;
                    }
                    List<BuildingType2> allBType2 = BuildingTypesHelper.GetBuildingType2ListFor(bType);
                    foreach (var bType2 in allBType2)
                    {
                        // These entries get an icon and no def, unlike the definition-based tabs.
                        CountFilter filter = new CountFilter
                        {
                            key = bType2.ToString(),
                            icon = SpritesHandler.GetBuildingTypeSprite(bType2)
                        };
                        filter.filter = g => ((Building)g).definition.buildingType2 == bType2;
                        bTypeFilters.Add(filter);
                    }
                }
                yield return buildingsDict.InitialiseCO(bTypeFilters, "section_BuildingDefinition", false);
            }

            foodDict.SetDataAvailable();
            buildingsDict.SetDataAvailable();
		}
        // Runs after every tab of this side has been built.
        base.Initialise();
        yield break;
	}

	/// <summary>
	/// Only the left panel's food tab needs a refresh when the game starts.
	/// </summary>
	public void OnGameStarted()
	{
		if (IsLeft)
		{
			foodDict.RefreshUI();
		}
	}

	public void SetTotal(int v)
	{
		totalPipsUI.SetTotal(v);

		// Overcrowding: when the total reaches the threshold and the mechanic's unique version is
		// available, the gem value is shown and the mechanic is unlocked. The counter is then
		// shown only while all three conditions hold. For example, with a threshold of 50, a total
		// of 52 unlocks and shows it, and a later total of 48 hides it again even though it stays
		// unlocked.
		int thresholdForOverPop = Game.I.yearController.YearControllerData.OverpipThreshold;
		if (overpipMechanicDefRef.isNull)
		{
			overpipMechanicDefRef.Set(MechanicsHandler.I.GetMechanicDef("Overcrowding"));
		}
		
		if (v >= thresholdForOverPop && overpipMechanicDefRef.reference.IsUniqueVersionAvailable())
		{
			// The gem value is read from the first entry of AllScales.
			int gemValue = Game.I.scalesHandler.GetGemValue(GemType.VillageSize, Game.I.scalesHandler.AllScales[0], false);
			overpipulationUI.SetNumber(gemValue);
			MechanicsHandler.I.Unlock(overpipMechanicDefRef.reference);
		}
		overpipulationUI.Show(MechanicsHandler.I.HasUnlocked(overpipMechanicDefRef.reference) && overpipMechanicDefRef.reference.IsUniqueVersionAvailable() && v >= thresholdForOverPop);
	}

	public void SetAvailable(int v)
	{
		availablePipsUI.SetTotal(v);
	}

	public void SetBusy(int v)
	{
		busyPipsUI.SetTotal(v);
	}

	public void SetChildren(int v)
	{
		childrenPips.SetTotal(v);
	}

	public void SetWorkable(int v)
	{
		workablePipsUI.SetTotal(v);
	}

	public void SetUnworkable(int v)
	{
		unworkablePipsUI.SetTotal(v);
	}

	/// <summary>
	/// The elder counter shows 1 or 0 depending on the flag.
	/// </summary>
	public void SetElder(bool isWorkableAndFree)
	{
		//Elder is in a workable idle state
		elderPipsUI.SetTotal(isWorkableAndFree ? 1 : 0);
	}

	public void SetAllSSAffected(int v)
	{
		ssAffectedPipsUI.SetTotal(v);
	}

	public Transform GetGuiTransform()
	{
		return totalPipsUI.transform;
	}

	//Pulse actions
	//-------------
	int zoomIndex = 0;
	/// <summary>
	/// Every pulse method passes the shared zoomIndex by ref, so successive pulses continue from
	/// the same index even when the list changes. Here the single elder is wrapped in a list.
	/// </summary>
	private void Pulse_Elder()
	{
		PulseUtilities.PulseCycling( new List<Creature> { Game.I.elder }, ref zoomIndex);
	}

	/// <summary>
	/// The optional job and class filters are chained lazily onto the busy set, and a null argument
	/// applies no filter. The same pattern is used in the two methods below.
	/// </summary>
	private void Pulse_Busy(JobDefinition jobDef = null, ClassDefinition classDef = null)
	{
        IEnumerable<Pipo> pips = Game.I.pipsHandler.GetAllWorkableBusyPips();
        if (jobDef != null)
        {
            pips = pips.Where(x => x.MatchesJob(jobDef));
        }
        if (classDef != null)
        {
            pips = pips.Where(x => x.MatchesClass(classDef));
        }
        PulseUtilities.PulseCycling( pips, ref zoomIndex, PulseType.Error);
	}

	private void Pulse_Unworkable(JobDefinition jobDef = null, ClassDefinition classDef = null)
	{
        IEnumerable<Pipo> pips = Game.I.pipsHandler.GetAllUnworkableAdultPips();
        if (jobDef != null)
        {
            pips = pips.Where(x => x.MatchesJob(jobDef));
        }
        if (classDef != null)
        {
            pips = pips.Where(x => x.MatchesClass(classDef));
        }
        PulseUtilities.PulseCycling( pips, ref zoomIndex, PulseType.Error);
	}

	/// <summary>
	/// Unlike the other pulse methods, this one does not cycle; it hands the whole filtered set of
	/// busy or unworkable adults to EH.I.Pop_Pips.
	/// </summary>
	private void Pulse_BusyAndUnworkable(JobDefinition jobDef = null, ClassDefinition classDef = null)
	{
        IEnumerable<Pipo> pips = Game.I.pipsHandler.GetAllAliveAdultPips()
                                                   .Where(x => x.WorkableAndBusy || x.UnworkableAdult);
        if (jobDef != null)
        {
            pips = pips.Where(x => x.MatchesJob(jobDef));
        }
        if (classDef != null)
        {
            pips = pips.Where(x => x.MatchesClass(classDef));
        }
        EH.I.Pop_Pips(pips);
	}

    private void Pulse_Children(ClassDefinition classDef = null)
    {
        // Children are taken from the living pips.
        PulseUtilities.PulseCycling(Game.I.pipsHandler.GetAllAlivePips_NoAlloc().Where(x => x.IsChild), ref zoomIndex, PulseType.Error);
    }

    private void Pulse_AllSSAffected()
    {
        PulseUtilities.PulseCycling(Game.I.pipsHandler.GetAllPips().Where(p => p.HasAnySpecialState()), ref zoomIndex, PulseType.Error);
    }

    private void Pulse_Available()
	{
		PulseUtilities.PulseCycling( Game.I.pipsHandler.AllWorkableFreePips, ref zoomIndex);
	}

	private void Pulse_Total()
	{
		PulseUtilities.PulseCycling( Game.I.pipsHandler.GetAllAlivePips_NoAlloc(), ref zoomIndex);
	}

	private void Pulse_Workable()
	{
		PulseUtilities.PulseCycling( Game.I.pipsHandler.GetAllWorkablePips(), ref zoomIndex);
	}

	public void PulseHungryPips()
	{
		PulseUtilities.PulseCycling( Game.I.pipsHandler.GetAllHungryPips(), ref zoomIndex, PulseType.Error);
	}

	public void PulseHungryAnimals()
	{
		// Pulses animals that are not wild and have no food assigned.
		PulseUtilities.PulseCycling( Game.I.creaturesHandler.GetAllCreatures().Where(c => c.definition.isAnimal &&
									   !c.definition.isWild &&
									   !Game.I.buildingsHandler.HasFoodAssigned(c)), ref zoomIndex, PulseType.Error);
	}

	public void PulseAvailablePipsOfClass(ClassDefinition classDefinition)
	{
		// Same as the available-workers pulse, limited to pips matching the given class.
		PulseUtilities.PulseCycling( Game.I.pipsHandler.AllWorkableFreePips.Where(x => x.MatchesClass(classDefinition)), ref zoomIndex);
	}

    public void PulseBusyPips( JobDefinition jobDef = null, ClassDefinition classDef = null)
    {
        // The public pulse entry points do nothing while the panel's GameObject is inactive; the
        // click handlers have no such check.
        if (!gameObject.activeSelf)
        {
            return;
        }
        busyPipsUI.Pulse();
        Pulse_Busy(jobDef, classDef);
    }

    public void PulseBusyAndUnavailablePips(JobDefinition jobDef = null, ClassDefinition classDef = null)
    {
		if (!gameObject.activeSelf)
		{
			return;
		}
		// A counter is only pulsed when its last shown total is above zero, although the set of
		// pips is popped either way.
		if (busyPipsUI.LastTotal > 0)
        {
			busyPipsUI.Pulse();
		}
		if (unworkablePipsUI.LastTotal > 0)
        {
			unworkablePipsUI.Pulse();
		}
		Pulse_BusyAndUnworkable(jobDef, classDef);
    }

    public void PulseMissingElder()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        PulseUtilities.PulseCycling( new List<Creature> { Game.I.elder }, ref zoomIndex, PulseType.Error);
    }

    public void PulseAvailableWorkers()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        availablePipsUI.Pulse();
        Pulse_Available();
    }

    public override void Enter()
	{
		base.Enter();
		// The base behaviour always runs, while resizing and shifting happen only with
		// autoAnimate; Exit undoes this with hoverOffSize and a delta of 0.
		if (!autoAnimate)
			return;
		uiRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, hoverOnSize);
		SetShownDelta(shownDelta);
	}

	public override void Exit()
	{
		base.Exit();
		if (!autoAnimate)
			return;
		uiRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, hoverOffSize);
		SetShownDelta(0);
	}

	public void RefreshCounts(bool forced)
	{
		// Counts are not refreshed while the game is loading, and forced is passed unchanged to
		// every tab of this side.
		if (Game.I.IsCurrentlyLoading)
        {
			return;
        }


		if (!IsLeft)
		{
			racesDict.RefreshCount(forced);
			pipsSSDict.RefreshCount(forced);
			vipsDict.RefreshCount(forced);
			miscDict.RefreshCount(forced);
			professionsDict.RefreshCount(forced);
			professionsBourgeoiseDict.RefreshCount(forced);
			classesDict.RefreshCount(forced);
			creaturesDict.RefreshCount(forced);
		}
		else
		{
			foodDict.RefreshCount(forced);
			buildingSSDict.RefreshCount(forced);
			buildingsDict.RefreshCount(forced);
		}
	}
}
