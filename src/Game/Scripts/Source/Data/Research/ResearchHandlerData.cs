/*
 * Captures ResearchHandler state for saving: point totals, the building being researched, the
 * known buildings, container selections and points, and chosen paths. SetValues reads a handler,
 * Save writes to storage, Load reads storage, and GetValues applies everything back. The three
 * dictionaries and the path list are nested save objects that write under their own key prefixes.
 * Each KnownResearchBuildingData is built with its index so it saves and loads its own slot.
 */
using System.Collections.Generic;

public class ResearchHandlerData : AbstractSaveData {
	public int currentPoints;
	
	public int overflowPoints;
	
	//@note: this is only used when researchTree!=null, meaning (hopefully) only on old savefiles
	public string currentResearchBuildingName;
	/// <summary>
	/// Zero means no building is being researched.
	/// </summary>
	public int currentResearchBuildingDefID;
	public int nTiers;
	public int nKnown;
	
	private bool _hasStartedResearch;
	private bool _hasInitialisedResearch;
	
    public KnownResearchBuildingData[] buildingsKnownData;

	public SavedDict<int, int> containerSelectionChoices;
	public SavedDict<int, int> containerSelectionChoices_defID;
	public SavedDict<int, int> containerCurrentPoints;
	public SavedList<string> chosenPaths;

	public ResearchHandlerData() {
		// Key prefixes are rhC, rhD and rhP; the constructor default puts them in the game save
		// system.
		containerSelectionChoices = new SavedDict<int, int>("rhC");
		containerSelectionChoices_defID = new SavedDict<int, int>("rhD");
		containerCurrentPoints = new SavedDict<int,int>("rhP");
		
		this.chosenPaths = new SavedList<string>("chosenPaths");
	}
	
	public void SetValues(ResearchHandler r) {
		currentPoints = r.CurrentPoints;
		overflowPoints = r.overflowPoints;
		
		BuildingDefinition charDef = r.GetCurrentResearchingBuilding();
		if (charDef != null) {
			currentResearchBuildingDefID = charDef.ID;
		} else {
			currentResearchBuildingDefID = 0;
		}
		
		// Only the tier count is kept; the tiers themselves are not saved.
		var tiers = new List<ResearchTier>(r.GetAllTiers());
		this.nTiers = tiers.Count;
		
		List<int> known = r.GetKnownBuildingsDefs();
		this.nKnown = known.Count;
		
		this.buildingsKnownData = new KnownResearchBuildingData[nKnown];
		for(int i=0; i < nKnown; i++){
			// Each entry takes its index i, which is also the index Load uses to recreate it.
			this.buildingsKnownData[i] = new KnownResearchBuildingData(i);
			this.buildingsKnownData[i].SetValues(known[i]);
		}
		
		
		containerSelectionChoices_defID.SetValues(r.containerSelectionChoices_DefID);
		// With the new container logic on, this dictionary is left as it was, so Save still writes
		// its previous contents.
		if (!BuildingResearchContainer.USE_NEW_CONTAINER_LOGIC) {
			containerSelectionChoices.SetValues(r.containerSelectionChoices);
		}
		
		containerCurrentPoints.SetValues(r.containerCurrentPoints);
		chosenPaths.SetValues(r.chosenPaths);
		
		_hasStartedResearch = r._hasStartedResearch;
		_hasInitialisedResearch = r._hasInitialisedResearch;
	}
	
	public void GetValues(ResearchHandler r)
	{
		int[] known = new int[nKnown];
		for(int i = 0; i < nKnown; i++)
			buildingsKnownData[i].GetValues(ref known[i]);
		
		// Paths and definition-ID choices are restored before RefreshPathsFromIDs, which reads
		// those choices together with buildingsKnownData.
		chosenPaths.GetValues(out r.chosenPaths);
		containerSelectionChoices_defID.GetValues(r.containerSelectionChoices_DefID);
		Game.I.researchHandler.RefreshPathsFromIDs(r.containerSelectionChoices_DefID, buildingsKnownData);
		
		foreach(var k in known) {
			// Knowledge is enabled with false for each saved building ID, in saved order.
			r.EnableKnowledgeOfBuilding(k, false);
		}
		containerSelectionChoices.GetValues(r.containerSelectionChoices);
		containerCurrentPoints.GetValues(r.containerCurrentPoints);
		
		// A positive ID takes priority over the name. The building resumes only if it is not yet
		// known and its path is supported, and the saved points are forced after it becomes
		// current. Otherwise research is marked as not started.
		if (currentResearchBuildingDefID > 0) {
			var bdef2 = Game.I.buildingsHandler.GetDefinitionByID(this.currentResearchBuildingDefID);
			if (!Game.I.researchHandler.HasKnowledgeOf(bdef2) && Game.I.researchHandler.HasItsPathSupported(bdef2)) {
				Game.I.researchTree.SetCurrentResearchingBuilding(bdef2);
				r.ForceCurrentPoints(this.currentPoints);
			} else {
				_hasStartedResearch = false;
			}
		} else if (currentResearchBuildingName != "") {
			// Name-based branch, reached when no ID was saved; unlike the ID branch it does not
			// check whether the building is already known.
			var bdef2 = Game.I.buildingsHandler.GetDefinitionByName(this.currentResearchBuildingName);		

			if (Game.I.researchHandler.HasItsPathSupported(bdef2)) {
				Game.I.researchTree.SetCurrentResearchingBuilding(bdef2);
				r.ForceCurrentPoints(this.currentPoints);
			} else {
				_hasStartedResearch = false;
			}
		}
		
		r.overflowPoints = this.overflowPoints;

		// The started flag reflects the choice above, so a rejected building leaves research
		// stopped.
		r.ForceStartedResearch(_hasStartedResearch);
		r._hasInitialisedResearch = _hasInitialisedResearch;
	}
	
	public void Save()
	{
		SS.SetInt("research_currentPoints", currentPoints);
		SS.SetInt("research_overflowPoints", overflowPoints);
		SS.SetInt("research_current_building_def", currentResearchBuildingDefID);
		
		SS.SetInt("known_buildings_number", nKnown);
		SS.SetInt("research_tiers_number", nTiers);
		
		// buildingsKnownData must already be filled by SetValues or Load, or this loop throws.
		foreach(KnownResearchBuildingData r in buildingsKnownData)
			r.Save();
		
		SS.SetBool("research__hasStartedResearch", _hasStartedResearch);
		SS.SetBool("research__hasInitialisedResearch", _hasInitialisedResearch);
		
		containerSelectionChoices_defID.Save();
		containerSelectionChoices.Save();
		containerCurrentPoints.Save();
		
		chosenPaths.Save();
	}
	
	public void Load()
	{
		currentPoints = SS.GetInt("research_currentPoints");
		overflowPoints = SS.GetInt("research_overflowPoints");
		currentResearchBuildingName = SS.GetString("research_current_building_name");
		currentResearchBuildingDefID = SS.GetInt("research_current_building_def");
		nKnown = SS.GetInt("known_buildings_number");
		// Entries are created before loading so each one reads the keys for its own index.
		buildingsKnownData = new KnownResearchBuildingData[nKnown];
		for(int i=0; i < nKnown; i++){
			buildingsKnownData[i] = new KnownResearchBuildingData(i);
		}
		foreach(KnownResearchBuildingData r in buildingsKnownData)
			r.Load();
		nTiers = SS.GetInt("research_tiers_number");
		
		_hasStartedResearch = SS.GetBool("research__hasStartedResearch");
		_hasInitialisedResearch = SS.GetBool("research__hasInitialisedResearch");
		
		containerSelectionChoices_defID.Load();
		containerSelectionChoices.Load();
		containerCurrentPoints.Load();
		
		chosenPaths.Load();
	}

	public override string ToString() {
		var me = "";
		
		me += $"Current points {currentPoints}";
		me += $"   overflow points {overflowPoints}";

		me += $"\nResearching building: {currentResearchBuildingDefID}";

		foreach (var data in buildingsKnownData) {
			me += $"\n{data}";
		}
		
		return me;
	}
}
