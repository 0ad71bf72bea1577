using System.Collections.Generic;

// Curing a pip of one creature special state (one logic per state, its ID the param) in a building that cures it:
// a patient is chosen and kept there while the workers cure him, paying the building's curing resource.
public class Action_CureCSS : ActionLogic
{
	public static bool VERBOSE;

	// A pip that could cure himself is taken as a worker only when he is one of these patients
	public static bool ALLOW_PIPS_TO_CURE_THEMSELVES;

	// The pips being cured now
	public static List<Pipo> currentPatients = new List<Pipo>();

	private CreatureSpecialStateDefinition CSS => Game.I.specialStatesHandler.GetCSSByDefID(Param);

	public override GameElementDefinition GED => CSS;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		ActionCost c = new ActionCost { Turns = Definition.DefaultCost.Turns, Resources = new List<Resource>() };
		ResourceType curing = building.definition.CuringResource(CSS);
		if (curing != null)
		{
			c.Resources.Add(Resource.CreateSingle(curing));
		}
		return c;
	}

	public override List<Creature> WorkerAndTargetCreatures
	{
		get
		{
			List<Creature> list = new List<Creature>(building.workerPips);
			list.AddRange(building.targetCreatures);
			return list;
		}
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!building.IsBuilt || !building.CanUseForActions)
		{
			return false;
		}
		return building.definition.CanCure(CSS);
	}

	public override bool CouldPerform(bool pop = false)
	{
		if (!base.CouldPerform(pop))
		{
			return false;
		}
		return !EH.If(Patients().Count == 0, "notarget", pop);
	}

	private List<Creature> Patients()
	{
		CreatureSpecialStateDefinition css = CSS;
		return Game.I.creaturesHandler.GetAllCreatures().LWhere((Creature c) => c.definition.isPip && c.IsAlive && c.InVillage && c._isFree && !c.HasPlacedInsideBuilding
			&& c.HasSpecialState(css) && !c.CannotBeCuredFrom(css) && !currentPatients.Contains(c as Pipo));
	}

	public override bool _TryPerform(bool pop = false)
	{
		List<Creature> patients = Patients();
		if (patients.Count == 0)
		{
			return false;
		}
		Pipo patient = patients.ChooseOne() as Pipo;
		building.targetCreatures.Clear();
		building.targetCreatures.Add(patient);
		currentPatients.Add(patient);
		if (!(ALLOW_PIPS_TO_CURE_THEMSELVES && patient.CanCureHimselfFrom(CSS)))
		{
			patient.SetOccupied(WorkAction.CureCSS);
			patient._isActionControlled = true;
		}
		if (VERBOSE) Cat.Debug.LogError($"[CureCSS] {building.name} takes {patient.name} as patient for {CSS.name}");
		return true;
	}

	public override void Rollback()
	{
		base.Rollback();
		ReleasePatients(building);
	}

	protected override void _CompletePerform(Building b)
	{
		foreach (Creature patient in b.targetCreatures)
		{
			patient.RemoveSpecialState(CSS);
		}
		if (VERBOSE) Cat.Debug.LogError($"[CureCSS] {b.name} cured {b.targetCreatures.Count} of {CSS.name}");
		ReleasePatients(b);
	}

	private static void ReleasePatients(Building b)
	{
		foreach (Creature patient in b.targetCreatures)
		{
			currentPatients.Remove(patient as Pipo);
			patient._isActionControlled = false;
			if (patient.saveData.occupyAction == WorkAction.CureCSS)
			{
				Game.I.creaturesHandler.FreeCreature(patient);
			}
		}
	}
}
