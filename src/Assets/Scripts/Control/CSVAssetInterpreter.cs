/*
 * Imports event balance data from the "Events - Events" sheet into the EventDefinition assets in
 * event_dict, then derives chain links and reports mismatches. The first pass walks each data row
 * and skips the header row, blank names, and rows whose definition or logic prefab cannot be
 * found. For every other row it copies columns into the definition and also inspects the logic
 * prefab's selectors, effects and constraints to collect the mechanics that gate the event. A
 * second pass, which needs every row's PrevTags already set, fills nextEvents, and a third pass
 * logs events that no chain can reach. When EVENTS_CHECK_EXISTING_DEFS is set, it cross-checks
 * sheet, definitions and logic prefabs; TEST_SINGLE limits the passes to TEST_SINGLE_EVENT.
 */
using Cat;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = Cat.Debug;

public partial class CSVAssetInterpreter
{
	/// <summary>
	/// Runs start to finish with no catch. An unrecognised severity, nature or duration makes
	/// Enum.Parse throw, and an apocalypse phase outside 1 to 3 throws too. Either case ends the
	/// import mid-way, and the rows already handled keep their changes and SetDirty calls.
	/// </summary>
	public static void ReadEvents()
	{
		// Only this row field is cleared up front, so a run in which no row reaches the select
		// columns leaves it empty rather than holding a previous run's value.
		eventSelectBonus = "";
		// Row 0 of the grid is the header, which is why the row loop below starts at 1.
		string[,] csvGrid = ReadBalanceData("Events - Events", "");
		// Called before any lookup, because event_dict, scales_dict, eclasses_dict and
		// mechanic_dict are all read from here on.
		SetupDicts();
		Debug.LogWarning($"N Events: {event_dict.Keys.Count}");
		// This count includes the header row, so it is one more than the number of data rows.
		Debug.LogWarning($"N Keys in CSV: {csvGrid.GetLength(0)}");
		// These four report strings start empty and gain a heading on their first entry, then one
		// name per line. The two sheet-side lists are only logged inside the
		// EVENTS_CHECK_EXISTING_DEFS block at the end.
		string csvEventsWithoutDefinition = "";
		string csvEventsWithoutLogic = "";
		string definitionsNotInCsv = "";
		string logicsNotInCsv = "";
		// Records every non-blank name in the sheet, including rows skipped later, so the end
		// checks can tell which definitions and prefabs the sheet mentions at all.
		List<string> csvEventNames = new List<string>();
		CHECK_cssThreatRangesResult = "";
		string errors = "";
		// Any continue inside this loop abandons the rest of the row. Fields already assigned keep
		// their new values, but nothing further is parsed and SetDirty is not reached for that
		// row.
		for (int i = 1; i < csvGrid.GetLength(0); i++)
		{
			string eventName = csvGrid[i, 0];
			if (string.IsNullOrEmpty(eventName))
			{
				continue;
			}
			csvEventNames.Add(eventName);
			// True when test mode is off, or when this row is the single test event.
			if (!TEST_SINGLE || !(eventName != TEST_SINGLE_EVENT.name))
			{
				GameExpansion gameExpansion = StringToGameExpansion(csvGrid[i, 6]);
				// A row whose expansion column maps to NONE only has its expansion set and its ID
				// zeroed, then the loop moves on, so none of the other columns are read for it.
				if (gameExpansion == GameExpansion.NONE)
				{
					if (event_dict.ContainsKey(eventName))
					{
						EventDefinition noExpansionEventDef = event_dict.SafeGet(eventName);
						noExpansionEventDef.expansion = gameExpansion;
						noExpansionEventDef.ID = 0;
						if (GConfig.I.enableNobles && noExpansionEventDef.expansion == GameExpansion.NOBLES)
						{
							noExpansionEventDef.expansion = GameExpansion.BASE;
						}
						SetDirty(noExpansionEventDef);
					}
					else
					{
						UnityEngine.Debug.LogWarning("Could not find event named " + eventName);
					}
					continue;
				}
				if (!event_dict.ContainsKey(eventName))
				{
					// Names containing "test" in any case are skipped without being reported.
					if (!eventName.ToLower().Contains("test"))
					{
						if (csvEventsWithoutDefinition == "")
						{
							csvEventsWithoutDefinition = $"Events in CSV not in EventDefinition:";
						}
						csvEventsWithoutDefinition = $"{csvEventsWithoutDefinition}\n{eventName}";
					}
					continue;
				}
				EventDefinition eventDef = event_dict[eventName];
				// A row is only processed when a logic prefab loads, because the mechanics scan
				// further down reads that prefab's child components.
				if (EventController.LoadEventLogicPrefab(eventDef) == null)
				{
					if (!eventName.ToLower().Contains("test"))
					{
						if (csvEventsWithoutLogic == "")
						{
							csvEventsWithoutLogic = $"Events in CSV not in EventLogic:";
						}
						csvEventsWithoutLogic = $"{csvEventsWithoutLogic}\n{eventName}";
					}
					continue;
				}
				// The ID from column 8 is set before the merge block, because that block compares
				// it with the merged event's ID.
				eventDef.ID = ParseInt(csvGrid[i, 8]);
				Debug.LogWarning($"Reading design data for Event {eventDef.name}");
				// Progress is row index over total rows including the header. For example, row 50
				// of a 200-row grid shows 0.25.
				DisplayProgressBar("Reading Event data", $"Reading EventDefinition {eventDef.name}({i}/{csvGrid.GetLength(0)})", (float)i / (float)csvGrid.GetLength(0));
				string mergedEventName = csvGrid[i, 14];
				eventDef.IsMergeSource = false;
				// Column 14 names an event this one merges with. A different ID stores that ID as
				// mergedWithEventID. The same ID marks this event as the merge source with no
				// target. A merged event outside the active expansions clears the link and logs an
				// error.
				if (!mergedEventName.IsNullOrEmpty())
				{
					if (event_dict.TryGetValue(mergedEventName, out var mergedEvent))
					{
						if (!mergedEvent.MatchesExpansions)
						{
							Debug.LogError("Merged event " + mergedEventName + " is not in the expansion");
							eventDef.mergedWithEventID = 0;
						}
						else if (eventDef.ID != mergedEvent.ID)
						{
							eventDef.mergedWithEventID = mergedEvent.ID;
						}
						else
						{
							eventDef.IsMergeSource = true;
							eventDef.mergedWithEventID = 0;
						}
					}
					else
					{
						Debug.LogWarning("Could not find merged event " + mergedEventName);
					}
				}
				else
				{
					eventDef.mergedWithEventID = 0;
				}
				// A dash in column 15 reads as false rather than failing the parse.
				eventDef.IsMergedInSelectionOnly = ParseBool(csvGrid[i, 15], dashIsFalse: true);
				eventDef.shownInAgepedia = true;
				eventDef.expansion = gameExpansion;
				// With nobles enabled, NOBLES content is filed under BASE.
				if (GConfig.I.enableNobles && eventDef.expansion == GameExpansion.NOBLES)
				{
					eventDef.expansion = GameExpansion.BASE;
				}
				eventDef.rarity = ParseInt(csvGrid[i, 62]);
				eventDef.arrivalChoice = StringToArrivalChoice(csvGrid[i, 63]);
				// Classes are rebuilt from scratch on every import. Column 21 always adds a main
				// class, and column 22 adds a second class only when it is non-empty.
				eventDef.classes = new List<EventClass>();
				string mainEclassStrName = csvGrid[i, 21].ToLower();
				string eclassStrName = csvGrid[i, 22].ToLower();
				eventDef.AddClass(StringToEventClass(eclasses_dict, mainEclassStrName));
				if (eclassStrName != "")
				{
					eventDef.AddClass(StringToEventClass(eclasses_dict, eclassStrName));
				}
				eventDef.scaleConditions = new List<ScaleCondition>();
				string scaleName = ParseScaleName(csvGrid[i, 25].ToLower());
				// "special" and "season" scales produce no scale condition. Any other scale must
				// exist in scales_dict, or the row is abandoned with a warning.
				if (scaleName != "special" && scaleName != "season")
				{
					if (!scales_dict.ContainsKey(scaleName))
					{
						Debug.LogWarning("No scale " + scaleName + ". Skipping event.");
						continue;
					}
					// Columns 23, 24 and 25 feed the condition, and IsBoon is passed in. A null
					// result simply adds nothing.
					ScaleCondition scaleCondition = ParseScaleCondition(csvGrid, i, 23, 24, 25, eventDef.IsBoon);
					if (scaleCondition != null)
					{
						eventDef.scaleConditions.Add(scaleCondition);
					}
				}
				// Any text at all in column 61 marks the event as unique.
				eventDef.unique = csvGrid[i, 61] != string.Empty;
				List<EventTrait> traits = new List<EventTrait>();
				List<string> tags = new List<string>();
				// Tag columns 51 to 56 inclusive, six in all. Each non-empty tag is kept as
				// lowercase text. A trait is added only when the tag parses to one that matches
				// the active expansions, so an unknown tag still counts toward tags and the
				// mechanic lookups below.
				for (int j = 51; j <= 56; j++)
				{
					string tag = csvGrid[i, j].ToLower();
					if (!(tag == ""))
					{
						EventTrait eventTrait = ParseEventTraitFromTag(tag);
						if (eventTrait != null && eventTrait.MatchesExpansions)
						{
							traits.Add(eventTrait);
						}
						tags.Add(tag);
					}
				}
				// Choice events always carry the "choice" tag and trait, even when no tag column
				// lists it.
				if (eventDef.IsChoice() && !tags.Contains("choice"))
				{
					tags.Add("choice");
					EventTrait choiceTrait = ParseEventTraitFromTag("choice");
					if (choiceTrait != null)
					{
						traits.Add(choiceTrait);
					}
				}
				if (tags.Count == 0)
				{
					UnityEngine.Debug.LogWarning($"No Event Tags found for {eventDef.name}");
				}
				// Distinct removes a trait that two columns produced twice.
				eventDef.traits = traits.Distinct().ToArray();
				// Column 58 is parsed ignoring case. The overrides that follow run in order, so a
				// boon or Lucky event ends as good even when it is also minor.
				eventDef.Severity = (EventSeverity)Enum.Parse(typeof(EventSeverity), csvGrid[i, 58], ignoreCase: true);
				if (eventDef.IsMinor)
				{
					eventDef.Severity = EventSeverity.minor;
				}
				// Nature here is still the value the definition held before this row's nature
				// column is applied further down.
				if (eventDef.IsBoon || eventDef.Nature == EventNature.Lucky)
				{
					eventDef.Severity = EventSeverity.good;
				}
				// Duration is also still the stored value at this point, since this row's duration
				// is parsed below. Choice comes from column 45 reading exactly "Choice", from a
				// Choice duration, or from column 20 reading "Choice-Auto".
				eventDef.isChoice = csvGrid[i, 45] == "Choice" || eventDef.Duration == EventDuration.Choice;
				bool isChoiceAuto = csvGrid[i, 20] == "Choice-Auto";
				eventDef.isChoice |= isChoiceAuto;
				string choiceKey = csvGrid[i, 46];
				// Column 46 normally holds the choice key. When the event is a choice but column
				// 45 is not literally "Choice", column 45 itself holds the key. For example,
				// column 20 "Choice-Auto" with column 45 "pick" reads choices under "pick".
				if (eventDef.isChoice && csvGrid[i, 45] != "Choice")
				{
					choiceKey = csvGrid[i, 45];
				}
				if (eventDef.isChoice && !choiceKey.IsNullOrEmpty())
				{
					ReadEventChoices(eventDef, choiceKey.ToLower());
				}
				string natureStr = csvGrid[i, 19];
				// CanBeMinor is taken from the raw text before "Risk-Minor" is renamed to "Risk"
				// below.
				eventDef.CanBeMinor = natureStr == "Risk-Minor";
				if (natureStr == "FRisk")
				{
					natureStr = "ScaleFlow";
				}
				if (natureStr == "Boon")
				{
					natureStr = "Lucky";
				}
				if (natureStr == "Boss")
				{
					natureStr = "Risk";
				}
				if (natureStr == "Risk-Minor")
				{
					natureStr = "Risk";
				}
				bool luckyApocalypse = false;
				// "ApocGood" becomes a Lucky nature and sets luckyApocalypse, the only row value
				// that sets that flag.
				if (natureStr == "ApocGood")
				{
					natureStr = "Lucky";
					luckyApocalypse = true;
				}
				eventDef.Nature = (EventNature)Enum.Parse(typeof(EventNature), natureStr, ignoreCase: true);
				eventDef.luckyApocalypse = luckyApocalypse;
				string durationStr = csvGrid[i, 20];
				// Column 20 also drives isChoice above. Here "Choice-Auto" collapses to the plain
				// Choice duration.
				if (durationStr == "Choice-Auto")
				{
					durationStr = "Choice";
				}
				eventDef.Duration = (EventDuration)Enum.Parse(typeof(EventDuration), durationStr, ignoreCase: true);
				// These class-level fields hold the current row's lowercased text and are
				// overwritten on every processed row. eventDataConstraints is read further down to
				// find a mechanic constraint.
				eventSelectNumber = csvGrid[i, 33].ToLower();
				eventSelectCondition = csvGrid[i, 34].ToLower();
				eventSelectType = csvGrid[i, 35].ToLower();
				eventSelectSubtype = csvGrid[i, 36].ToLower();
				eventSelectName = csvGrid[i, 37].ToLower();
				eventSelectBonus = csvGrid[i, 38].ToLower();
				eventSelectMinTargets = csvGrid[i, 39].ToLower();
				eventEffectTiming = csvGrid[i, 43].ToLower();
				eventEffectTarget = csvGrid[i, 44].ToLower();
				eventEffectType = csvGrid[i, 45].ToLower();
				eventEffectSubtype = csvGrid[i, 46].ToLower();
				eventEffectStrength = csvGrid[i, 47].ToLower();
				eventEffectParam1 = csvGrid[i, 48].ToLower();
				eventEffectParam2 = csvGrid[i, 49].ToLower();
				eventEffectBonus = csvGrid[i, 50].ToLower();
				eventDataConstraints = csvGrid[i, 57].ToLower();
				eventConstraintType = csvGrid[i, 59].ToLower();
				eventConstraintValue = csvGrid[i, 60].ToLower();
				eventConstraintMinTargets = csvGrid[i, 40].ToLower();
				eventConstraintMinPips = csvGrid[i, 41].ToLower();
				eventConstraintPreferredPips = csvGrid[i, 42].ToLower();
				if (EVENTS_PARSE_LOGICS && eventDef.EventLogicPrefab == null)
				{
					Debug.LogWarning("No event logic found for event " + eventName);
				}
				// Column 71 "nrelative" in any case maps to Logical, and any other text goes
				// through EnumUtils.Parse. A "REL" in column 75 later overrides this with
				// Relative.
				if (csvGrid[i, 71].ToLower() == "nrelative")
				{
					eventDef.chainType = EventChainType.Logical;
				}
				else
				{
					eventDef.chainType = EnumUtils.Parse<EventChainType>(csvGrid[i, 71]);
				}
				eventDef.chainFrom = ExtractChainDefinition(eventDef, csvGrid[i, 72]);
				string chainRoot = csvGrid[i, 73];
				// "-" and "nopath" both mean no root tag.
				if (chainRoot == "-" || chainRoot == "nopath")
				{
					chainRoot = "";
				}
				string chainBranch = csvGrid[i, 74];
				eventDef.chainExclusiveTags.root = chainRoot;
				eventDef.chainExclusiveTags.branch = chainBranch;
				eventDef.chainChoicePath = csvGrid[i, 76];
				// Column 77 sets NextNumber. Only "-" and "X" give 0, "F" gives 1 and turns on
				// fate chaining, and numbers are truncated with a floor of 1. For example, "0" and
				// "0.5" both give 1, and "2.7" gives 2. A 0 later stops nextEvents from being
				// filled.
				string nextNumberStr = csvGrid[i, 77];
				if (nextNumberStr == "-" || nextNumberStr == "X")
				{
					eventDef.NextNumber = 0;
				}
				else if (nextNumberStr == "F")
				{
					eventDef.NextNumber = 1;
				}
				else
				{
					float nextNumber = ParseFloat(nextNumberStr);
					if (nextNumber < 1f)
					{
						eventDef.NextNumber = 1;
					}
					else
					{
						eventDef.NextNumber = (int)nextNumber;
					}
				}
				eventDef.FateChaining = nextNumberStr == "F";
				// Fate seeding is on by default. It is turned off for minor events whose main
				// class is the any class, and for lucky events. Seeded events are skipped by the
				// reachability check at the end.
				eventDef.FateSeeded = true;
				if ((eventDef.GetMainClass().isAny && eventDef.IsMinor) || eventDef.IsLucky())
				{
					eventDef.FateSeeded = false;
				}
				// Column 11 is read twice: any truthy value allows boss, and exactly "E" also
				// makes the event boss-only. A ScaleFlow boss only logs an error and is still
				// stored.
				eventDef.CanBeBoss = ParseBool(csvGrid[i, 11], dashIsFalse: true);
				if (eventDef.Nature == EventNature.ScaleFlow && eventDef.CanBeBoss)
				{
					UnityEngine.Debug.LogError(eventDef.name + " should NOT be boss since it is a ScaleFlow!");
				}
				eventDef.BossExclusive = csvGrid[i, 11] == "E";
				eventDef.CanBeReckoning = ParseBool(csvGrid[i, 12], dashIsFalse: true);
				eventDef.PrevTagRequired = csvGrid[i, 75] == "TAG";
				if (csvGrid[i, 75] == "REL")
				{
					eventDef.chainType = EventChainType.Relative;
				}
				// Column 79 is split on commas with each part trimmed, and a lone "-" means no
				// prev tags. Unlike this, a "-" in column 80 is kept as a current tag.
				string prevTagsStr = csvGrid[i, 79].Trim(' ');
				eventDef.PrevTags = new string[0];
				if (!string.IsNullOrEmpty(prevTagsStr) && !prevTagsStr.Equals("-"))
				{
					eventDef.PrevTags = prevTagsStr.Split(',').Select(delegate(string s)
					{
						return s.Trim(' ');
					}).ToArray();
				}
				string currentTagsStr = csvGrid[i, 80].Trim(' ');
				eventDef.CurrentTags = new string[0];
				if (!string.IsNullOrEmpty(currentTagsStr))
				{
					eventDef.CurrentTags = currentTagsStr.Split(',').Select(delegate(string s)
					{
						return s.Trim(' ');
					}).ToArray();
				}
				if (eventDef.IsApocalypse())
				{
					// Column 64 must be 1, 2 or 3 for apocalypse events. Any other value, such as
					// 4 or an empty cell, throws and stops the whole import.
					switch (ParseInt(csvGrid[i, 64]))
					{
					case 1:
						eventDef.apocalypsePhase = ApocalypsePhase.Phase1;
						break;
					case 2:
						eventDef.apocalypsePhase = ApocalypsePhase.Phase2;
						break;
					case 3:
						eventDef.apocalypsePhase = ApocalypsePhase.Phase3;
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
				}
				// Column 65 is where the unlock trigger columns begin.
				ReadEventUnlockTrigger(eventDef, 65, csvGrid, i);
				EventLogic eventLogicPrefab = eventDef.EventLogicPrefab;
				// Inactive children are included, so disabled selectors, effects and constraints
				// still count toward the mechanics.
				EventSelector[] selectors = eventLogicPrefab.GetComponentsInChildren<EventSelector>(includeInactive: true);
				EventEffect[] effects = eventLogicPrefab.GetComponentsInChildren<EventEffect>(includeInactive: true);
				EventConstraint[] constraints = eventLogicPrefab.GetComponentsInChildren<EventConstraint>(includeInactive: true);
				// Mechanics are appended freely and duplicates are removed once at the end. Most
				// checks below look only at the first component of a given type, while the two
				// resource effects loop over every instance.
				List<MechanicDefinition> mechanics = new List<MechanicDefinition>();
				if (eventDef.IsMinor)
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_Events_Minor".ToLower()));
				}
				if (eventDataConstraints.Contains("mechanic"))
				{
					// Takes the first space-separated word containing "mechanic", expected in the
					// form mechanic:name, and looks up "mechanic_" plus the name with the indexer.
					// For example, "mechanic:floods" looks up "mechanic_floods". That indexer
					// throws on a missing key, whereas SafeGet is used elsewhere.
					string[] mechanicConstraintParts = eventDataConstraints.Split(' ').FirstOrDefault((string x) => x.Contains("mechanic")).Split(':');
					MechanicDefinition mechanic = mechanic_dict["mechanic_" + mechanicConstraintParts[1].ToLower()];
					mechanics.Add(mechanic);
				}
				if (effects.Any((EventEffect x) => x is SpecialStateCreatureEffect))
				{
					SpecialStateCreatureEffect specialStateCreatureEffect = effects.First((EventEffect x) => x is SpecialStateCreatureEffect) as SpecialStateCreatureEffect;
					if (specialStateCreatureEffect.cssDefinition.UnlockingMechanic != null)
					{
						mechanics.Add(specialStateCreatureEffect.cssDefinition.UnlockingMechanic);
					}
				}
				if (effects.Any((EventEffect x) => x is SpecialStatePipoEffect))
				{
					SpecialStatePipoEffect spipo = effects.First((EventEffect x) => x is SpecialStatePipoEffect) as SpecialStatePipoEffect;
					if (spipo.cssDef.UnlockingMechanic != null)
					{
						mechanics.Add(spipo.cssDef.UnlockingMechanic);
					}
				}
				if (effects.Any((EventEffect x) => x is CureCSSPipoEffect))
				{
					CureCSSPipoEffect cureCSSPipoEffect = effects.First((EventEffect x) => x is CureCSSPipoEffect) as CureCSSPipoEffect;
					if (cureCSSPipoEffect.curedCSSDef != null && cureCSSPipoEffect.curedCSSDef.UnlockingMechanic != null)
					{
						mechanics.Add(cureCSSPipoEffect.curedCSSDef.UnlockingMechanic);
					}
				}
				if (constraints.Any((EventConstraint x) => x is HasSeenGameDef))
				{
					HasSeenGameDef hasSeenGameDef = constraints.First((EventConstraint x) => x is HasSeenGameDef) as HasSeenGameDef;
					if (hasSeenGameDef.GDef.UnlockingMechanic != null)
					{
						mechanics.Add(hasSeenGameDef.GDef.UnlockingMechanic);
					}
				}
				if (constraints.Any((EventConstraint x) => x is HasPipsEventConstraint))
				{
					HasPipsEventConstraint hasPipsEventConstraint = constraints.First((EventConstraint x) => x is HasPipsEventConstraint) as HasPipsEventConstraint;
					if (hasPipsEventConstraint.pipFilters.withCSS != null && hasPipsEventConstraint.pipFilters.withCSS.UnlockingMechanic != null)
					{
						mechanics.Add(hasPipsEventConstraint.pipFilters.withCSS.UnlockingMechanic);
					}
				}
				if (effects.Any((EventEffect x) => x is SpecialStateBuildingEffect))
				{
					SpecialStateBuildingEffect specialStateBuildingEffect = effects.First((EventEffect x) => x is SpecialStateBuildingEffect) as SpecialStateBuildingEffect;
					if (specialStateBuildingEffect.bssDef.UnlockingMechanic != null)
					{
						mechanics.Add(specialStateBuildingEffect.bssDef.UnlockingMechanic);
					}
				}
				if (effects.Any((EventEffect x) => x is CureBSSBuildingEffect))
				{
					CureBSSBuildingEffect cureBSSBuildingEffect = effects.First((EventEffect x) => x is CureBSSBuildingEffect) as CureBSSBuildingEffect;
					if (cureBSSBuildingEffect.curedBSSDef.UnlockingMechanic != null)
					{
						mechanics.Add(cureBSSBuildingEffect.curedBSSDef.UnlockingMechanic);
					}
				}
				// Set when a VIP from an effect or selector lies outside the active expansions. It
				// is combined into ContentDisabled at the end of the row.
				bool hasVipOutsideExpansions = false;
				if (eventDef.traits.Any((EventTrait x) => x.eventTag == EventTag.Vip))
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_VIPs".ToLower()));
				}
				if (effects.Any((EventEffect x) => x is SetVIPEffect))
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_VIPs".ToLower()));
					VipDefinition vipDef = (effects.FirstOrDefault((EventEffect x) => x is SetVIPEffect) as SetVIPEffect).vipDefinition;
					if (vipDef != null)
					{
						if (!vipDef.MatchesExpansions)
						{
							hasVipOutsideExpansions = true;
						}
						MechanicDefinition mechanic = FindMechanic(vipDef);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
				}
				// PipoEventSelector is examined twice, first for its VIP definition and then for
				// its tag filters, both on the first such selector only.
				if (selectors.Any((EventSelector x) => x is PipoEventSelector))
				{
					VipDefinition vipDef = (selectors.FirstOrDefault((EventSelector x) => x is PipoEventSelector) as PipoEventSelector).pipSelectionFilters.vipDefinition;
					if (vipDef != null)
					{
						if (!vipDef.MatchesExpansions)
						{
							hasVipOutsideExpansions = true;
						}
						MechanicDefinition mechanic = FindMechanic(vipDef);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
				}
				if (selectors.Any((EventSelector x) => x is PipoEventSelector))
				{
					PipoEventSelector pipoEventSelector = selectors.FirstOrDefault((EventSelector x) => x is PipoEventSelector) as PipoEventSelector;
					if (pipoEventSelector.pipSelectionFilters.onlyWithTags.HasElements())
					{
						foreach (TraitDefinition tagTrait in pipoEventSelector.pipSelectionFilters.onlyWithTags)
						{
							if (tagTrait.UnlockingMechanic != null)
							{
								mechanics.Add(tagTrait.UnlockingMechanic);
							}
						}
					}
				}
				if (eventDef.traits.Any((EventTrait x) => x.eventTag == EventTag.Mystery))
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_mystery".ToLower()));
				}
				if (effects.Any((EventEffect x) => x is MorphTerrainEffect))
				{
					// A morphed terrain contributes its own mechanic and that of the creature it
					// spawns. A spawned creature named "WildPip" also adds the wild pip VIP
					// mechanic.
					EventEffect effect = effects.First((EventEffect x) => x is MorphTerrainEffect);
					if ((effect as MorphTerrainEffect).def != null)
					{
						MechanicDefinition terrainMechanic = FindMechanic((effect as MorphTerrainEffect).def);
						if (terrainMechanic != null)
						{
							mechanics.Add(terrainMechanic);
						}
						CreatureDefinition spawnedCreature = (effect as MorphTerrainEffect).def.spawnedCreature;
						if (spawnedCreature != null)
						{
							if (spawnedCreature.name == "WildPip")
							{
								mechanics.Add(mechanic_dict.SafeGet("mechanic_vip_wildpip".ToLower()));
							}
							MechanicDefinition creatureMechanic = FindMechanic(spawnedCreature);
							if (creatureMechanic != null)
							{
								mechanics.Add(creatureMechanic);
							}
						}
					}
				}
				if (effects.Any((EventEffect x) => x is RemoveTerrainEffect))
				{
					EventEffect effect = effects.First((EventEffect x) => x is RemoveTerrainEffect);
					if ((effect as RemoveTerrainEffect).def != null)
					{
						MechanicDefinition terrainMechanic = FindMechanic((effect as RemoveTerrainEffect).def);
						if (terrainMechanic != null)
						{
							mechanics.Add(terrainMechanic);
						}
						CreatureDefinition spawnedCreature = (effect as RemoveTerrainEffect).def.spawnedCreature;
						if (spawnedCreature != null)
						{
							if (spawnedCreature.name == "WildPip")
							{
								mechanics.Add(mechanic_dict.SafeGet("mechanic_vip_wildpip".ToLower()));
							}
							MechanicDefinition creatureMechanic = FindMechanic(spawnedCreature);
							if (creatureMechanic != null)
							{
								mechanics.Add(creatureMechanic);
							}
						}
					}
					// The removed terrain's trait is read as a ResourceBountyTerrainTrait to reach
					// the creature it yields.
					if ((effect as RemoveTerrainEffect).trait != null)
					{
						CreatureDefinition creatureDef = ((effect as RemoveTerrainEffect).trait as ResourceBountyTerrainTrait).creatureDef;
						MechanicDefinition creatureMechanic = FindMechanic(creatureDef);
						if (creatureMechanic != null)
						{
							mechanics.Add(creatureMechanic);
						}
					}
				}
				if (selectors.Any((EventSelector x) => x is TerrainEventSelector))
				{
					TerrainEventSelector terrainEventSelector = selectors.First((EventSelector x) => x is TerrainEventSelector) as TerrainEventSelector;
					// Each terrain the selector is restricted to adds its unlocking mechanic.
					foreach (TerrainDefinition onlyOfDefinition in terrainEventSelector.terrainSelectionFilters.onlyOfDefinitions)
					{
						if (onlyOfDefinition.UnlockingMechanic != null)
						{
							mechanics.Add(onlyOfDefinition.UnlockingMechanic);
						}
					}
				}
				if (effects.Any((EventEffect x) => x is BonusBuildingTerrainEffect))
				{
					EventEffect effect = effects.First((EventEffect x) => x is BonusBuildingTerrainEffect);
					if ((effect as BonusBuildingTerrainEffect).buildingDefinition != null)
					{
						MechanicDefinition mechanic = FindMechanic((effect as BonusBuildingTerrainEffect).buildingDefinition);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
				}
				if (selectors.Any((EventSelector x) => x is NewCreatureEventSelector))
				{
					NewCreatureEventSelector newCreatureEventSelector = selectors.First((EventSelector x) => x is NewCreatureEventSelector) as NewCreatureEventSelector;
					if (newCreatureEventSelector.creatureDefinition != null)
					{
						MechanicDefinition mechanic = FindMechanic(newCreatureEventSelector.creatureDefinition);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
					if (newCreatureEventSelector.creatureSelectionFilters.vipDef != null)
					{
						MechanicDefinition mechanic = FindMechanic(newCreatureEventSelector.creatureSelectionFilters.vipDef);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
				}
				// Boon events never get the definition-trait mechanic, even when they carry these
				// effects.
				if (!eventDef.IsBoon && effects.Any((EventEffect x) => x is DisappearCreatureEffect))
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Definitions".ToLower()));
				}
				if (!eventDef.IsBoon && effects.Any((EventEffect x) => x is AddDefinitionTraitEventEffect))
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Definitions".ToLower()));
				}
				if (effects.Any((EventEffect x) => x is AddBuildingTraitEventEffect || x is AddCreatureTraitEventEffect || x is AddPipoTraitEventEffect))
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Instances".ToLower()));
				}
				if (effects.Any((EventEffect x) => x is GiveResourcesAtPipoEventEffect))
				{
					foreach (EventEffect effect in from x in effects
						where x is GiveResourcesAtPipoEventEffect
						select x)
					{
						GiveResourcesAtPipoEventEffect giveResourcesAtPipoEventEffect = effect as GiveResourcesAtPipoEventEffect;
						// An effect with no resource type filter adds nothing. Otherwise, each
						// listed resource type contributes its mechanic.
						if (!giveResourcesAtPipoEventEffect.resourceFilters.onlyOfTypes.HasElements())
						{
							continue;
						}
						foreach (ResourceType onlyOfType in giveResourcesAtPipoEventEffect.resourceFilters.onlyOfTypes)
						{
							MechanicDefinition mechanic = FindMechanic(onlyOfType);
							if (mechanic != null)
							{
								mechanics.Add(mechanic);
							}
						}
					}
				}
				if (effects.Any((EventEffect x) => x is DissipateResourcesAtPipoEffect))
				{
					foreach (EventEffect effect in from x in effects
						where x is DissipateResourcesAtPipoEffect
						select x)
					{
						DissipateResourcesAtPipoEffect dissipateResourcesAtPipoEffect = effect as DissipateResourcesAtPipoEffect;
						if (!dissipateResourcesAtPipoEffect.resourceFilters.onlyOfTypes.HasElements())
						{
							continue;
						}
						foreach (ResourceType onlyOfType in dissipateResourcesAtPipoEffect.resourceFilters.onlyOfTypes)
						{
							MechanicDefinition mechanic = FindMechanic(onlyOfType);
							if (mechanic != null)
							{
								mechanics.Add(mechanic);
							}
						}
					}
				}
				if (effects.Any((EventEffect x) => x is AddExchangeEventEffect))
				{
					AddExchangeEventEffect addExchangeEventEffect = effects.First((EventEffect x) => x is AddExchangeEventEffect) as AddExchangeEventEffect;
					// Both option subsets of the exchange's tag assignment are scanned the same
					// way.
					foreach (GameElementDefinition optionDef in addExchangeEventEffect.TagAssignment.OptionsSubset)
					{
						MechanicDefinition mechanic = FindMechanic(optionDef);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
					foreach (GameElementDefinition optionDef in addExchangeEventEffect.TagAssignment.OptionsSubset2)
					{
						MechanicDefinition mechanic = FindMechanic(optionDef);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
				}
				if (effects.Any((EventEffect x) => x is RemoveTagEffect))
				{
					TagLinkType tagLinkType = (effects.FirstOrDefault((EventEffect x) => x is RemoveTagEffect) as RemoveTagEffect).linkType;
					// Self links map to creature tags, and Connection and Action links map to
					// connections. Any other link type adds no mechanic.
					switch (tagLinkType)
					{
					case TagLinkType.Self:
						mechanics.Add(mechanic_dict.SafeGet("Mechanic_CreatureTags".ToLower()));
						break;
					case TagLinkType.Connection:
					case TagLinkType.Action:
						mechanics.Add(mechanic_dict.SafeGet("Mechanic_CreatureConnections".ToLower()));
						break;
					}
				}
				if (eventDef.ConnectionAssignments.HasElements())
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_CreatureConnections".ToLower()));
				}
				if (eventDef.TagAssignments.HasElements())
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_CreatureTags".ToLower()));
					// Only the first tag assignment is checked for a label trait.
					if (eventDef.TagAssignments.FirstOrDefault().Trait is LabelTraitDefinition labelTraitDefinition)
					{
						MechanicDefinition mechanic = FindMechanic(labelTraitDefinition.LabelDef);
						if (mechanic != null)
						{
							mechanics.Add(mechanic);
						}
					}
				}
				if (effects.Any((EventEffect x) => x is AddCreatureTraitEventEffect))
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Quirks".ToLower()));
				}
				if (eventDef.isChoice && !eventDef.IsBoon)
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_Events_Choices".ToLower()));
				}
				if (eventDef.Duration == EventDuration.Weather || eventDef.Duration == EventDuration.WeatherShort)
				{
					mechanics.Add(mechanic_dict.SafeGet("Mechanic_Events_Weather".ToLower()));
				}
				// Each trait's tag and each raw tag is tried as "Mechanic_Ev_" plus the tag,
				// lowercased, and added only if it exists. For example, tag "storm" looks up
				// "mechanic_ev_storm".
				foreach (EventTrait trait in eventDef.traits)
				{
					EventTag eventTag = trait.eventTag;
					string mechanicName = ("Mechanic_Ev_" + eventTag).ToLower();
					if (mechanic_dict.ContainsKey(mechanicName))
					{
						mechanics.Add(mechanic_dict.SafeGet(mechanicName));
					}
				}
				foreach (string tag in tags)
				{
					string mechanicName = ("Mechanic_Ev_" + tag).ToLower();
					if (mechanic_dict.ContainsKey(mechanicName))
					{
						mechanics.Add(mechanic_dict.SafeGet(mechanicName));
					}
				}
				// Any mechanic means the event is locked at start. The event is registered under
				// the mechanic with the highest AutoSort, and on a tie MaxBy picks one of them.
				eventDef.Mechanics = mechanics.Distinct().ToArray();
				eventDef.unlockedFromStart = true;
				if (eventDef.Mechanics.HasElements())
				{
					eventDef.unlockedFromStart = false;
					AddToMechanic(eventDef.Mechanics.MaxBy((MechanicDefinition x) => x.AutoSort), eventDef);
				}
				else
				{
					eventDef.UnlockingMechanic = null;
				}
				// The event is disabled when a referenced VIP is out of expansion, or when any
				// mechanic belongs to an expansion that is not owned. Mechanics whose expansion is
				// NONE never disable it.
				eventDef.ContentDisabled = hasVipOutsideExpansions || eventDef.Mechanics.Any((MechanicDefinition x) => x.expansion != GameExpansion.NONE && !ExpansionChecker.HasExpansion(x.expansion));
				SetDirty(eventDef);
			}
		}
		// Runs after the row loop because linking needs every definition's PrevTags. Every
		// definition's nextEvents is reset first, so in test mode all but the test event end up
		// empty. Candidates come from the whole dictionary, including definitions not in the
		// sheet.
		foreach (EventDefinition eventDef in event_dict.Values)
		{
			eventDef.nextEvents = new EventDefinition[0];
			if (!TEST_SINGLE || !(eventDef.name != TEST_SINGLE_EVENT.name))
			{
				if (eventDef.NextNumber != 0 && eventDef.CurrentTags.HasElements() && ExpansionChecker.HasExpansion(eventDef.expansion))
				{
					// Matching is a substring test against the first current tag only. For
					// example, current tag "flood" links to events whose prev tags include "flood"
					// or "flood_big". The event itself qualifies if its own prev tags match.
					eventDef.nextEvents = (from x in event_dict.Values
						where x.PrevTags.Any((string prevTag) => prevTag.Contains(eventDef.CurrentTags[0]))
						select x).ToArray();
					if (eventDef.nextEvents.Length == 0)
					{
						Debug.Log("Event " + eventDef.name + " with current tags " + eventDef.CurrentTags.ToJoinedString("", "", ", ") + " has ZERO next events");
					}
					SetDirty(eventDef);
				}
			}
		}
		// Checks for reachability only. Events that are fate seeded, minor or lucky, fake or
		// internal, or outside owned expansions are skipped. Each remaining event is searched for
		// in every definition's nextEvents, which costs the square of the event count.
		foreach (EventDefinition eventDef in event_dict.Values)
		{
			if (TEST_SINGLE && eventDef.name != TEST_SINGLE_EVENT.name)
			{
				continue;
			}
			if (!ExpansionChecker.HasExpansion(eventDef.expansion) || eventDef.FateSeeded || eventDef.Nature == EventNature.Minor || eventDef.Nature == EventNature.Lucky || eventDef.isFake || eventDef.isInternal)
			{
				continue;
			}
			if (!eventDef.PrevTags.HasElements())
			{
				Debug.Log("Event " + eventDef.name + " has NO prev tags");
			}
			bool foundAsNextEvent = false;
			foreach (EventDefinition otherEventDef in event_dict.Values)
			{
				if (otherEventDef.nextEvents.Contains(eventDef))
				{
					foundAsNextEvent = true;
					break;
				}
			}
			if (!foundAsNextEvent)
			{
				Debug.Log("Event " + eventDef.name + " is NEVER found as a NEXT event");
			}
		}
		DisplayProgressBar("Saving assets...", "", 1f);
		DisplayProgressBar("Check existing definitions...", "", 1f);
		if (EVENTS_CHECK_EXISTING_DEFS)
		{
			// Logic prefabs are matched to definitions by the naming rule name plus "_Logic".
			GameObject[] eventLogicPrefabs = EventController.LoadAllEventLogicPrefabs();
			string definitionsWithoutLogic = "";
			foreach (EventDefinition eventDef in event_dict.Values)
			{
				if (eventDef == null)
				{
					Debug.LogWarning("NULL Def in defs dict");
					continue;
				}
				if (eventDef.name.ToLower().Contains("test") || eventDef.isFake)
				{
					continue;
				}
				// A definition absent from the sheet has its ID zeroed and is saved, besides being
				// listed.
				if (!csvEventNames.Contains(eventDef.name))
				{
					if (definitionsNotInCsv == "")
					{
						definitionsNotInCsv = "Events in EventDefinition not in CSV";
					}
					definitionsNotInCsv = $"{definitionsNotInCsv}\n{eventDef.name}";
					eventDef.ID = 0;
					SetDirty(eventDef);
				}
				string eventLogicName = eventDef.name + "_Logic";
				if (!eventLogicPrefabs.Any((GameObject x) => x.name == eventLogicName))
				{
					if (definitionsWithoutLogic == "")
					{
						definitionsWithoutLogic = "Events with definition but no logic:";
					}
					definitionsWithoutLogic = $"{definitionsWithoutLogic}\n{eventDef.name}";
				}
			}
			string logicsWithoutDefinition = "";
			foreach (GameObject eventLogicPrefab in eventLogicPrefabs)
			{
				// Replace strips every "_Logic" in the prefab name, not just the suffix, before
				// comparing with sheet names and dictionary keys.
				string eventName = eventLogicPrefab.name.Replace("_Logic", "");
				if (!eventName.ToLower().Contains("test"))
				{
					if (!csvEventNames.Contains(eventName))
					{
						if (logicsNotInCsv == "")
						{
							logicsNotInCsv = "Events in EventLogic not in CSV";
						}
						logicsNotInCsv = $"{logicsNotInCsv}\n{eventLogicPrefab.name}";
					}
					if (!event_dict.ContainsKey(eventName))
					{
						if (logicsWithoutDefinition == "")
						{
							logicsWithoutDefinition = "Events with logic but no definition:";
						}
						logicsWithoutDefinition = $"{logicsWithoutDefinition}\n{eventLogicPrefab.name}";
					}
				}
			}
			// The six lists are logged as warnings, each only when non-empty.
			if (csvEventsWithoutDefinition != "")
			{
				Debug.LogWarning(csvEventsWithoutDefinition);
			}
			if (csvEventsWithoutLogic != "")
			{
				Debug.LogWarning(csvEventsWithoutLogic);
			}
			if (definitionsNotInCsv != "")
			{
				Debug.LogWarning(definitionsNotInCsv);
			}
			if (logicsNotInCsv != "")
			{
				Debug.LogWarning(logicsNotInCsv);
			}
			if (logicsWithoutDefinition != "")
			{
				Debug.LogWarning(logicsWithoutDefinition);
			}
			if (definitionsWithoutLogic != "")
			{
				Debug.LogWarning(definitionsWithoutLogic);
			}
			string eventsWithoutExec = "";
			foreach (EventDefinition eventDef in event_dict.Values)
			{
				// Only events in active expansions with a logic prefab are checked. One of the
				// three mini-animation components anywhere under the prefab is enough to pass.
				if (!eventDef.MatchesExpansions)
				{
					continue;
				}
				EventLogic eventLogicPrefab = eventDef.EventLogicPrefab;
				if (!(eventLogicPrefab == null))
				{
					ExecEffectMiniAnimation execEffectMiniAnimation = eventLogicPrefab.GetComponentInChildren<ExecEffectMiniAnimation>();
					MiniAnimCopier miniAnimCopier = eventLogicPrefab.GetComponentInChildren<MiniAnimCopier>();
					MiniAnimSubstitutor miniAnimSubstitutor = eventLogicPrefab.GetComponentInChildren<MiniAnimSubstitutor>();
					if (execEffectMiniAnimation == null && miniAnimCopier == null && miniAnimSubstitutor == null)
					{
						if (eventsWithoutExec == "")
						{
							eventsWithoutExec = "Events with no EXEC:";
						}
						eventsWithoutExec = $"{eventsWithoutExec}\n{eventLogicPrefab.name}";
					}
				}
			}
			if (eventsWithoutExec != "")
			{
				// A missing mini-animation component is reported as an error, unlike the mismatch
				// lists above, which are warnings.
				Debug.LogError(eventsWithoutExec);
			}
		}
		if (!errors.IsNullOrEmpty())
		{
			Debug.LogError(errors);
		}
		// The final bar is shown at full and then cleared, so no progress dialog is left open when
		// the method returns normally.
		DisplayProgressBar("Finished!", "", 1f);
		ClearProgressBar();
	}
}
