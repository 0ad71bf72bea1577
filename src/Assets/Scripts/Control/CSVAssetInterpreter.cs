using Cat;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = Cat.Debug;

public partial class CSVAssetInterpreter
{
	public static void ReadEvents()
	{
		eventSelectBonus = "";
		string[,] array = ReadBalanceData("Events - Events", "");
		SetupDicts();
		Debug.LogWarning($"N Events: {event_dict.Keys.Count}");
		Debug.LogWarning($"N Keys in CSV: {array.GetLength(0)}");
		string text = "";
		string text2 = "";
		string text3 = "";
		string text4 = "";
		List<string> list = new List<string>();
		CHECK_cssThreatRangesResult = "";
		string text5 = "";
		for (int i = 1; i < array.GetLength(0); i++)
		{
			string text6 = array[i, 0];
			if (string.IsNullOrEmpty(text6))
			{
				continue;
			}
			list.Add(text6);
			if (!TEST_SINGLE || !(text6 != TEST_SINGLE_EVENT.name))
			{
				GameExpansion gameExpansion = StringToGameExpansion(array[i, 6]);
				if (gameExpansion == GameExpansion.NONE)
				{
					if (event_dict.ContainsKey(text6))
					{
						EventDefinition eventDefinition = event_dict.SafeGet(text6);
						eventDefinition.expansion = gameExpansion;
						eventDefinition.ID = 0;
						if (GConfig.I.enableNobles && eventDefinition.expansion == GameExpansion.NOBLES)
						{
							eventDefinition.expansion = GameExpansion.BASE;
						}
						SetDirty(eventDefinition);
					}
					else
					{
						UnityEngine.Debug.LogWarning("Could not find event named " + text6);
					}
					continue;
				}
				if (!event_dict.ContainsKey(text6))
				{
					if (!text6.ToLower().Contains("test"))
					{
						if (text == "")
						{
							text = $"Events in CSV not in EventDefinition:";
						}
						text = $"{text}\n{text6}";
					}
					continue;
				}
				EventDefinition eventDefinition2 = event_dict[text6];
				if (EventController.LoadEventLogicPrefab(eventDefinition2) == null)
				{
					if (!text6.ToLower().Contains("test"))
					{
						if (text2 == "")
						{
							text2 = $"Events in CSV not in EventLogic:";
						}
						text2 = $"{text2}\n{text6}";
					}
					continue;
				}
				eventDefinition2.ID = ParseInt(array[i, 8]);
				Debug.LogWarning($"Reading design data for Event {eventDefinition2.name}");
				DisplayProgressBar("Reading Event data", $"Reading EventDefinition {eventDefinition2.name}({i}/{array.GetLength(0)})", (float)i / (float)array.GetLength(0));
				string text7 = array[i, 14];
				eventDefinition2.IsMergeSource = false;
				if (!text7.IsNullOrEmpty())
				{
					if (event_dict.TryGetValue(text7, out var value))
					{
						if (!value.MatchesExpansions)
						{
							Debug.LogError("Merged event " + text7 + " is not in the expansion");
							eventDefinition2.mergedWithEventID = 0;
						}
						else if (eventDefinition2.ID != value.ID)
						{
							eventDefinition2.mergedWithEventID = value.ID;
						}
						else
						{
							eventDefinition2.IsMergeSource = true;
							eventDefinition2.mergedWithEventID = 0;
						}
					}
					else
					{
						Debug.LogWarning("Could not find merged event " + text7);
					}
				}
				else
				{
					eventDefinition2.mergedWithEventID = 0;
				}
				eventDefinition2.IsMergedInSelectionOnly = ParseBool(array[i, 15], dashIsFalse: true);
				eventDefinition2.shownInAgepedia = true;
				eventDefinition2.expansion = gameExpansion;
				if (GConfig.I.enableNobles && eventDefinition2.expansion == GameExpansion.NOBLES)
				{
					eventDefinition2.expansion = GameExpansion.BASE;
				}
				eventDefinition2.rarity = ParseInt(array[i, 62]);
				eventDefinition2.arrivalChoice = StringToArrivalChoice(array[i, 63]);
				eventDefinition2.classes = new List<EventClass>();
				string text8 = array[i, 21].ToLower();
				string eclassStrName = array[i, 22].ToLower();
				eventDefinition2.AddClass(StringToEventClass(eclasses_dict, text8));
				if (eclassStrName != "")
				{
					eventDefinition2.AddClass(StringToEventClass(eclasses_dict, eclassStrName));
				}
				eventDefinition2.scaleConditions = new List<ScaleCondition>();
				string scaleName = ParseScaleName(array[i, 25].ToLower());
				if (scaleName != "special" && scaleName != "season")
				{
					if (!scales_dict.ContainsKey(scaleName))
					{
						Debug.LogWarning("No scale " + scaleName + ". Skipping event.");
						continue;
					}
					ScaleCondition scaleCondition = ParseScaleCondition(array, i, 23, 24, 25, eventDefinition2.IsBoon);
					if (scaleCondition != null)
					{
						eventDefinition2.scaleConditions.Add(scaleCondition);
					}
				}
				eventDefinition2.unique = array[i, 61] != string.Empty;
				List<EventTrait> list2 = new List<EventTrait>();
				List<string> list3 = new List<string>();
				for (int j = 51; j <= 56; j++)
				{
					string text9 = array[i, j].ToLower();
					if (!(text9 == ""))
					{
						EventTrait eventTrait = ParseEventTraitFromTag(text9);
						if (eventTrait != null && eventTrait.MatchesExpansions)
						{
							list2.Add(eventTrait);
						}
						list3.Add(text9);
					}
				}
				if (eventDefinition2.IsChoice() && !list3.Contains("choice"))
				{
					list3.Add("choice");
					EventTrait eventTrait2 = ParseEventTraitFromTag("choice");
					if (eventTrait2 != null)
					{
						list2.Add(eventTrait2);
					}
				}
				if (list3.Count == 0)
				{
					UnityEngine.Debug.LogWarning($"No Event Tags found for {eventDefinition2.name}");
				}
				eventDefinition2.traits = list2.Distinct().ToArray();
				eventDefinition2.Severity = (EventSeverity)Enum.Parse(typeof(EventSeverity), array[i, 58], ignoreCase: true);
				if (eventDefinition2.IsMinor)
				{
					eventDefinition2.Severity = EventSeverity.minor;
				}
				if (eventDefinition2.IsBoon || eventDefinition2.Nature == EventNature.Lucky)
				{
					eventDefinition2.Severity = EventSeverity.good;
				}
				eventDefinition2.isChoice = array[i, 45] == "Choice" || eventDefinition2.Duration == EventDuration.Choice;
				bool flag = array[i, 20] == "Choice-Auto";
				eventDefinition2.isChoice |= flag;
				string text10 = "";
				text10 = array[i, 46];
				if (eventDefinition2.isChoice && array[i, 45] != "Choice")
				{
					text10 = array[i, 45];
				}
				if (eventDefinition2.isChoice && !text10.IsNullOrEmpty())
				{
					ReadEventChoices(eventDefinition2, text10.ToLower());
				}
				string text11 = array[i, 19];
				eventDefinition2.CanBeMinor = text11 == "Risk-Minor";
				if (text11 == "FRisk")
				{
					text11 = "ScaleFlow";
				}
				if (text11 == "Boon")
				{
					text11 = "Lucky";
				}
				if (text11 == "Boss")
				{
					text11 = "Risk";
				}
				if (text11 == "Risk-Minor")
				{
					text11 = "Risk";
				}
				bool luckyApocalypse = false;
				if (text11 == "ApocGood")
				{
					text11 = "Lucky";
					luckyApocalypse = true;
				}
				eventDefinition2.Nature = (EventNature)Enum.Parse(typeof(EventNature), text11, ignoreCase: true);
				eventDefinition2.luckyApocalypse = luckyApocalypse;
				string text12 = array[i, 20];
				if (text12 == "Choice-Auto")
				{
					text12 = "Choice";
				}
				eventDefinition2.Duration = (EventDuration)Enum.Parse(typeof(EventDuration), text12, ignoreCase: true);
				eventSelectNumber = array[i, 33].ToLower();
				eventSelectCondition = array[i, 34].ToLower();
				eventSelectType = array[i, 35].ToLower();
				eventSelectSubtype = array[i, 36].ToLower();
				eventSelectName = array[i, 37].ToLower();
				eventSelectBonus = array[i, 38].ToLower();
				eventSelectMinTargets = array[i, 39].ToLower();
				eventEffectTiming = array[i, 43].ToLower();
				eventEffectTarget = array[i, 44].ToLower();
				eventEffectType = array[i, 45].ToLower();
				eventEffectSubtype = array[i, 46].ToLower();
				eventEffectStrength = array[i, 47].ToLower();
				eventEffectParam1 = array[i, 48].ToLower();
				eventEffectParam2 = array[i, 49].ToLower();
				eventEffectBonus = array[i, 50].ToLower();
				eventDataConstraints = array[i, 57].ToLower();
				eventConstraintType = array[i, 59].ToLower();
				eventConstraintValue = array[i, 60].ToLower();
				eventConstraintMinTargets = array[i, 40].ToLower();
				eventConstraintMinPips = array[i, 41].ToLower();
				eventConstraintPreferredPips = array[i, 42].ToLower();
				if (EVENTS_PARSE_LOGICS && eventDefinition2.EventLogicPrefab == null)
				{
					Debug.LogWarning("No event logic found for event " + text6);
				}
				if (array[i, 71].ToLower() == "nrelative")
				{
					eventDefinition2.chainType = EventChainType.Logical;
				}
				else
				{
					eventDefinition2.chainType = EnumUtils.Parse<EventChainType>(array[i, 71]);
				}
				eventDefinition2.chainFrom = ExtractChainDefinition(eventDefinition2, array[i, 72]);
				string text13 = array[i, 73];
				if (text13 == "-" || text13 == "nopath")
				{
					text13 = "";
				}
				string text14 = array[i, 74];
				eventDefinition2.chainExclusiveTags.root = text13;
				eventDefinition2.chainExclusiveTags.branch = text14;
				eventDefinition2.chainChoicePath = array[i, 76];
				string text15 = array[i, 77];
				if (text15 == "-" || text15 == "X")
				{
					eventDefinition2.NextNumber = 0;
				}
				else if (text15 == "F")
				{
					eventDefinition2.NextNumber = 1;
				}
				else
				{
					float num = ParseFloat(text15);
					if (num < 1f)
					{
						eventDefinition2.NextNumber = 1;
					}
					else
					{
						eventDefinition2.NextNumber = (int)num;
					}
				}
				eventDefinition2.FateChaining = text15 == "F";
				eventDefinition2.FateSeeded = true;
				if ((eventDefinition2.GetMainClass().isAny && eventDefinition2.IsMinor) || eventDefinition2.IsLucky())
				{
					eventDefinition2.FateSeeded = false;
				}
				eventDefinition2.CanBeBoss = ParseBool(array[i, 11], dashIsFalse: true);
				if (eventDefinition2.Nature == EventNature.ScaleFlow && eventDefinition2.CanBeBoss)
				{
					UnityEngine.Debug.LogError(eventDefinition2.name + " should NOT be boss since it is a ScaleFlow!");
				}
				eventDefinition2.BossExclusive = array[i, 11] == "E";
				eventDefinition2.CanBeReckoning = ParseBool(array[i, 12], dashIsFalse: true);
				eventDefinition2.PrevTagRequired = array[i, 75] == "TAG";
				if (array[i, 75] == "REL")
				{
					eventDefinition2.chainType = EventChainType.Relative;
				}
				string text16 = array[i, 79].Trim(' ');
				eventDefinition2.PrevTags = new string[0];
				if (!string.IsNullOrEmpty(text16) && !text16.Equals("-"))
				{
					eventDefinition2.PrevTags = text16.Split(',').Select(delegate(string s)
					{
						string text132 = s.Trim(' ');
						return text132;
					}).ToArray();
				}
				string text17 = array[i, 80].Trim(' ');
				eventDefinition2.CurrentTags = new string[0];
				if (!string.IsNullOrEmpty(text17))
				{
					eventDefinition2.CurrentTags = text17.Split(',').Select(delegate(string s)
					{
						string text132 = s.Trim(' ');
						return text132;
					}).ToArray();
				}
				if (eventDefinition2.IsApocalypse())
				{
					switch (ParseInt(array[i, 64]))
					{
					case 1:
						eventDefinition2.apocalypsePhase = ApocalypsePhase.Phase1;
						break;
					case 2:
						eventDefinition2.apocalypsePhase = ApocalypsePhase.Phase2;
						break;
					case 3:
						eventDefinition2.apocalypsePhase = ApocalypsePhase.Phase3;
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
				}
				ReadEventUnlockTrigger(eventDefinition2, 65, array, i);
				EventLogic eventLogicPrefab = eventDefinition2.EventLogicPrefab;
				EventSelector[] componentsInChildren = eventLogicPrefab.GetComponentsInChildren<EventSelector>(includeInactive: true);
				EventEffect[] componentsInChildren2 = eventLogicPrefab.GetComponentsInChildren<EventEffect>(includeInactive: true);
				EventConstraint[] componentsInChildren3 = eventLogicPrefab.GetComponentsInChildren<EventConstraint>(includeInactive: true);
				List<MechanicDefinition> list4 = new List<MechanicDefinition>();
				if (eventDefinition2.IsMinor)
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_Events_Minor".ToLower()));
				}
				if (eventDataConstraints.Contains("mechanic"))
				{
					string[] obj = eventDataConstraints.Split(' ').FirstOrDefault((string x) => x.Contains("mechanic")).Split(':');
					MechanicDefinition mechanicDefinition = mechanic_dict["mechanic_" + obj[1].ToLower()];
					list4.Add(mechanicDefinition);
				}
				if (componentsInChildren2.Any((EventEffect x) => x is SpecialStateCreatureEffect))
				{
					SpecialStateCreatureEffect specialStateCreatureEffect = componentsInChildren2.First((EventEffect x) => x is SpecialStateCreatureEffect) as SpecialStateCreatureEffect;
					if (specialStateCreatureEffect.cssDefinition.UnlockingMechanic != null)
					{
						list4.Add(specialStateCreatureEffect.cssDefinition.UnlockingMechanic);
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is SpecialStatePipoEffect))
				{
					SpecialStatePipoEffect spipo = componentsInChildren2.First((EventEffect x) => x is SpecialStatePipoEffect) as SpecialStatePipoEffect;
					if (spipo.cssDef.UnlockingMechanic != null)
					{
						list4.Add(spipo.cssDef.UnlockingMechanic);
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is CureCSSPipoEffect))
				{
					CureCSSPipoEffect cureCSSPipoEffect = componentsInChildren2.First((EventEffect x) => x is CureCSSPipoEffect) as CureCSSPipoEffect;
					if (cureCSSPipoEffect.curedCSSDef != null && cureCSSPipoEffect.curedCSSDef.UnlockingMechanic != null)
					{
						list4.Add(cureCSSPipoEffect.curedCSSDef.UnlockingMechanic);
					}
				}
				if (componentsInChildren3.Any((EventConstraint x) => x is HasSeenGameDef))
				{
					HasSeenGameDef hasSeenGameDef = componentsInChildren3.First((EventConstraint x) => x is HasSeenGameDef) as HasSeenGameDef;
					if (hasSeenGameDef.GDef.UnlockingMechanic != null)
					{
						list4.Add(hasSeenGameDef.GDef.UnlockingMechanic);
					}
				}
				if (componentsInChildren3.Any((EventConstraint x) => x is HasPipsEventConstraint))
				{
					HasPipsEventConstraint hasPipsEventConstraint = componentsInChildren3.First((EventConstraint x) => x is HasPipsEventConstraint) as HasPipsEventConstraint;
					if (hasPipsEventConstraint.pipFilters.withCSS != null && hasPipsEventConstraint.pipFilters.withCSS.UnlockingMechanic != null)
					{
						list4.Add(hasPipsEventConstraint.pipFilters.withCSS.UnlockingMechanic);
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is SpecialStateBuildingEffect))
				{
					SpecialStateBuildingEffect specialStateBuildingEffect = componentsInChildren2.First((EventEffect x) => x is SpecialStateBuildingEffect) as SpecialStateBuildingEffect;
					if (specialStateBuildingEffect.bssDef.UnlockingMechanic != null)
					{
						list4.Add(specialStateBuildingEffect.bssDef.UnlockingMechanic);
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is CureBSSBuildingEffect))
				{
					CureBSSBuildingEffect cureBSSBuildingEffect = componentsInChildren2.First((EventEffect x) => x is CureBSSBuildingEffect) as CureBSSBuildingEffect;
					if (cureBSSBuildingEffect.curedBSSDef.UnlockingMechanic != null)
					{
						list4.Add(cureBSSBuildingEffect.curedBSSDef.UnlockingMechanic);
					}
				}
				bool flag2 = false;
				if (eventDefinition2.traits.Any((EventTrait x) => x.eventTag == EventTag.Vip))
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_VIPs".ToLower()));
				}
				if (componentsInChildren2.Any((EventEffect x) => x is SetVIPEffect))
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_VIPs".ToLower()));
					EventEffect obj2 = componentsInChildren2.FirstOrDefault((EventEffect x) => x is SetVIPEffect);
					VipDefinition vipDef = (obj2 as SetVIPEffect).vipDefinition;
					if (vipDef != null)
					{
						if (!vipDef.MatchesExpansions)
						{
							flag2 = true;
						}
						MechanicDefinition item = FindMechanic(vipDef);
						if (item != null)
						{
							list4.Add(item);
						}
					}
				}
				if (componentsInChildren.Any((EventSelector x) => x is PipoEventSelector))
				{
					EventSelector selector = componentsInChildren.FirstOrDefault((EventSelector x) => x is PipoEventSelector);
					VipDefinition vipDef2 = (selector as PipoEventSelector).pipSelectionFilters.vipDefinition;
					if (vipDef2 != null)
					{
						if (!vipDef2.MatchesExpansions)
						{
							flag2 = true;
						}
						MechanicDefinition item2 = FindMechanic(vipDef2);
						if (item2 != null)
						{
							list4.Add(item2);
						}
					}
				}
				if (componentsInChildren.Any((EventSelector x) => x is PipoEventSelector))
				{
					EventSelector eventSelector = componentsInChildren.FirstOrDefault((EventSelector x) => x is PipoEventSelector);
					PipoEventSelector pipoEventSelector = eventSelector as PipoEventSelector;
					if (pipoEventSelector.pipSelectionFilters.onlyWithTags.HasElements())
					{
						foreach (TraitDefinition item3 in pipoEventSelector.pipSelectionFilters.onlyWithTags)
						{
							if (item3.UnlockingMechanic != null)
							{
								list4.Add(item3.UnlockingMechanic);
							}
						}
					}
				}
				if (eventDefinition2.traits.Any((EventTrait x) => x.eventTag == EventTag.Mystery))
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_mystery".ToLower()));
				}
				if (componentsInChildren2.Any((EventEffect x) => x is MorphTerrainEffect))
				{
					EventEffect effect = componentsInChildren2.First((EventEffect x) => x is MorphTerrainEffect);
					if ((effect as MorphTerrainEffect).def != null)
					{
						MechanicDefinition item4 = FindMechanic((effect as MorphTerrainEffect).def);
						if (item4 != null)
						{
							list4.Add(item4);
						}
						CreatureDefinition item5 = (effect as MorphTerrainEffect).def.spawnedCreature;
						if (item5 != null)
						{
							if (item5.name == "WildPip")
							{
								list4.Add(mechanic_dict.SafeGet("mechanic_vip_wildpip".ToLower()));
							}
							MechanicDefinition item6 = FindMechanic(item5);
							if (item6 != null)
							{
								list4.Add(item6);
							}
						}
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is RemoveTerrainEffect))
				{
					EventEffect effect2 = componentsInChildren2.First((EventEffect x) => x is RemoveTerrainEffect);
					if ((effect2 as RemoveTerrainEffect).def != null)
					{
						MechanicDefinition item7 = FindMechanic((effect2 as RemoveTerrainEffect).def);
						if (item7 != null)
						{
							list4.Add(item7);
						}
						CreatureDefinition item8 = (effect2 as RemoveTerrainEffect).def.spawnedCreature;
						if (item8 != null)
						{
							if (item8.name == "WildPip")
							{
								list4.Add(mechanic_dict.SafeGet("mechanic_vip_wildpip".ToLower()));
							}
							MechanicDefinition item9 = FindMechanic(item8);
							if (item9 != null)
							{
								list4.Add(item9);
							}
						}
					}
					if ((effect2 as RemoveTerrainEffect).trait != null)
					{
						CreatureDefinition creatureDef = ((effect2 as RemoveTerrainEffect).trait as ResourceBountyTerrainTrait).creatureDef;
						MechanicDefinition item10 = FindMechanic(creatureDef);
						if (item10 != null)
						{
							list4.Add(item10);
						}
					}
				}
				if (componentsInChildren.Any((EventSelector x) => x is TerrainEventSelector))
				{
					EventSelector eventSelector2 = componentsInChildren.First((EventSelector x) => x is TerrainEventSelector);
					TerrainEventSelector terrainEventSelector = eventSelector2 as TerrainEventSelector;
					foreach (TerrainDefinition onlyOfDefinition in terrainEventSelector.terrainSelectionFilters.onlyOfDefinitions)
					{
						if (onlyOfDefinition.UnlockingMechanic != null)
						{
							list4.Add(onlyOfDefinition.UnlockingMechanic);
						}
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is BonusBuildingTerrainEffect))
				{
					EventEffect effect3 = componentsInChildren2.First((EventEffect x) => x is BonusBuildingTerrainEffect);
					if ((effect3 as BonusBuildingTerrainEffect).buildingDefinition != null)
					{
						MechanicDefinition item11 = FindMechanic((effect3 as BonusBuildingTerrainEffect).buildingDefinition);
						if (item11 != null)
						{
							list4.Add(item11);
						}
					}
				}
				if (componentsInChildren.Any((EventSelector x) => x is NewCreatureEventSelector))
				{
					EventSelector selector2 = componentsInChildren.First((EventSelector x) => x is NewCreatureEventSelector);
					NewCreatureEventSelector newCreatureEventSelector = selector2 as NewCreatureEventSelector;
					if (newCreatureEventSelector.creatureDefinition != null)
					{
						MechanicDefinition item12 = FindMechanic(newCreatureEventSelector.creatureDefinition);
						if (item12 != null)
						{
							list4.Add(item12);
						}
					}
					if (newCreatureEventSelector.creatureSelectionFilters.vipDef != null)
					{
						MechanicDefinition item13 = FindMechanic(newCreatureEventSelector.creatureSelectionFilters.vipDef);
						if (item13 != null)
						{
							list4.Add(item13);
						}
					}
				}
				if (!eventDefinition2.IsBoon && componentsInChildren2.Any((EventEffect x) => x is DisappearCreatureEffect))
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Definitions".ToLower()));
				}
				if (!eventDefinition2.IsBoon && componentsInChildren2.Any((EventEffect x) => x is AddDefinitionTraitEventEffect))
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Definitions".ToLower()));
				}
				if (componentsInChildren2.Any((EventEffect x) => x is AddBuildingTraitEventEffect || x is AddCreatureTraitEventEffect || x is AddPipoTraitEventEffect))
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Instances".ToLower()));
				}
				if (componentsInChildren2.Any((EventEffect x) => x is GiveResourcesAtPipoEventEffect))
				{
					foreach (EventEffect item14 in from x in componentsInChildren2
						where x is GiveResourcesAtPipoEventEffect
						select x)
					{
						GiveResourcesAtPipoEventEffect giveResourcesAtPipoEventEffect = item14 as GiveResourcesAtPipoEventEffect;
						if (!giveResourcesAtPipoEventEffect.resourceFilters.onlyOfTypes.HasElements())
						{
							continue;
						}
						foreach (ResourceType onlyOfType in giveResourcesAtPipoEventEffect.resourceFilters.onlyOfTypes)
						{
							MechanicDefinition mechanicDefinition2 = FindMechanic(onlyOfType);
							if (mechanicDefinition2 != null)
							{
								list4.Add(mechanicDefinition2);
							}
						}
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is DissipateResourcesAtPipoEffect))
				{
					foreach (EventEffect item15 in from x in componentsInChildren2
						where x is DissipateResourcesAtPipoEffect
						select x)
					{
						DissipateResourcesAtPipoEffect dissipateResourcesAtPipoEffect = item15 as DissipateResourcesAtPipoEffect;
						if (!dissipateResourcesAtPipoEffect.resourceFilters.onlyOfTypes.HasElements())
						{
							continue;
						}
						foreach (ResourceType onlyOfType2 in dissipateResourcesAtPipoEffect.resourceFilters.onlyOfTypes)
						{
							MechanicDefinition mechanicDefinition3 = FindMechanic(onlyOfType2);
							if (mechanicDefinition3 != null)
							{
								list4.Add(mechanicDefinition3);
							}
						}
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is AddExchangeEventEffect))
				{
					AddExchangeEventEffect addExchangeEventEffect = componentsInChildren2.First((EventEffect x) => x is AddExchangeEventEffect) as AddExchangeEventEffect;
					foreach (GameElementDefinition optionsSubset in addExchangeEventEffect.TagAssignment.OptionsSubset)
					{
						MechanicDefinition mechanicDefinition4 = FindMechanic(optionsSubset);
						if (mechanicDefinition4 != null)
						{
							list4.Add(mechanicDefinition4);
						}
					}
					foreach (GameElementDefinition optionsSubset2 in addExchangeEventEffect.TagAssignment.OptionsSubset2)
					{
						MechanicDefinition mechanicDefinition5 = FindMechanic(optionsSubset2);
						if (mechanicDefinition5 != null)
						{
							list4.Add(mechanicDefinition5);
						}
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is RemoveTagEffect))
				{
					TagLinkType tagLinkType = (componentsInChildren2.FirstOrDefault((EventEffect x) => x is RemoveTagEffect) as RemoveTagEffect).linkType;
					switch (tagLinkType)
					{
					case TagLinkType.Self:
						list4.Add(mechanic_dict.SafeGet("Mechanic_CreatureTags".ToLower()));
						break;
					case TagLinkType.Connection:
					case TagLinkType.Action:
						list4.Add(mechanic_dict.SafeGet("Mechanic_CreatureConnections".ToLower()));
						break;
					}
				}
				if (eventDefinition2.ConnectionAssignments.HasElements())
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_CreatureConnections".ToLower()));
				}
				if (eventDefinition2.TagAssignments.HasElements())
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_CreatureTags".ToLower()));
					if (eventDefinition2.TagAssignments.FirstOrDefault().Trait is LabelTraitDefinition labelTraitDefinition)
					{
						MechanicDefinition mechanicDefinition6 = FindMechanic(labelTraitDefinition.LabelDef);
						if (mechanicDefinition6 != null)
						{
							list4.Add(mechanicDefinition6);
						}
					}
				}
				if (componentsInChildren2.Any((EventEffect x) => x is AddCreatureTraitEventEffect))
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_DynTraits_Quirks".ToLower()));
				}
				if (eventDefinition2.isChoice && !eventDefinition2.IsBoon)
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_Events_Choices".ToLower()));
				}
				if (eventDefinition2.Duration == EventDuration.Weather || eventDefinition2.Duration == EventDuration.WeatherShort)
				{
					list4.Add(mechanic_dict.SafeGet("Mechanic_Events_Weather".ToLower()));
				}
				foreach (EventTrait trait2 in eventDefinition2.traits)
				{
					EventTag eventTag = trait2.eventTag;
					string text18 = ("Mechanic_Ev_" + eventTag).ToLower();
					if (mechanic_dict.ContainsKey(text18))
					{
						list4.Add(mechanic_dict.SafeGet(text18));
					}
				}
				foreach (string item16 in list3)
				{
					string text19 = ("Mechanic_Ev_" + item16).ToLower();
					if (mechanic_dict.ContainsKey(text19))
					{
						list4.Add(mechanic_dict.SafeGet(text19));
					}
				}
				eventDefinition2.Mechanics = list4.Distinct().ToArray();
				eventDefinition2.unlockedFromStart = true;
				if (eventDefinition2.Mechanics.HasElements())
				{
					eventDefinition2.unlockedFromStart = false;
					AddToMechanic(eventDefinition2.Mechanics.MaxBy((MechanicDefinition x) => x.AutoSort), eventDefinition2);
				}
				else
				{
					eventDefinition2.UnlockingMechanic = null;
				}
				eventDefinition2.ContentDisabled = flag2 || eventDefinition2.Mechanics.Any((MechanicDefinition x) => x.expansion != GameExpansion.NONE && !ExpansionChecker.HasExpansion(x.expansion));
				SetDirty(eventDefinition2);
			}
		}
		foreach (EventDefinition eventDef in event_dict.Values)
		{
			eventDef.nextEvents = new EventDefinition[0];
			if (!TEST_SINGLE || !(eventDef.name != TEST_SINGLE_EVENT.name))
			{
				if (eventDef.NextNumber != 0 && eventDef.CurrentTags.HasElements() && ExpansionChecker.HasExpansion(eventDef.expansion))
				{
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
		foreach (EventDefinition value2 in event_dict.Values)
		{
			if (TEST_SINGLE && value2.name != TEST_SINGLE_EVENT.name)
			{
				continue;
			}
			if (!ExpansionChecker.HasExpansion(value2.expansion) || value2.FateSeeded || value2.Nature == EventNature.Minor || value2.Nature == EventNature.Lucky || value2.isFake || value2.isInternal)
			{
				continue;
			}
			if (!value2.PrevTags.HasElements())
			{
				Debug.Log("Event " + value2.name + " has NO prev tags");
			}
			bool flag3 = false;
			foreach (EventDefinition value3 in event_dict.Values)
			{
				if (value3.nextEvents.Contains(value2))
				{
					flag3 = true;
					break;
				}
			}
			if (!flag3)
			{
				Debug.Log("Event " + value2.name + " is NEVER found as a NEXT event");
			}
		}
		DisplayProgressBar("Saving assets...", "", 1f);
		DisplayProgressBar("Check existing definitions...", "", 1f);
		if (EVENTS_CHECK_EXISTING_DEFS)
		{
			GameObject[] array2 = EventController.LoadAllEventLogicPrefabs();
			string text20 = "";
			foreach (EventDefinition item17 in event_dict.Values)
			{
				if (item17 == null)
				{
					Debug.LogWarning("NULL Def in defs dict");
					continue;
				}
				if (item17.name.ToLower().Contains("test") || item17.isFake)
				{
					continue;
				}
				if (!list.Contains(item17.name))
				{
					if (text3 == "")
					{
						text3 = "Events in EventDefinition not in CSV";
					}
					text3 = $"{text3}\n{item17.name}";
					item17.ID = 0;
					SetDirty(item17);
				}
				string eventLogicName = item17.name + "_Logic";
				if (!array2.Any((GameObject x) => x.name == eventLogicName))
				{
					if (text20 == "")
					{
						text20 = "Events with definition but no logic:";
					}
					text20 = $"{text20}\n{item17.name}";
				}
			}
			string text21 = "";
			GameObject[] array3 = array2;
			foreach (GameObject obj3 in array3)
			{
				string item = obj3.name.Replace("_Logic", "");
				if (!item.ToLower().Contains("test"))
				{
					if (!list.Contains(item))
					{
						if (text4 == "")
						{
							text4 = "Events in EventLogic not in CSV";
						}
						text4 = $"{text4}\n{obj3.name}";
					}
					if (!event_dict.ContainsKey(item))
					{
						if (text21 == "")
						{
							text21 = "Events with logic but no definition:";
						}
						text21 = $"{text21}\n{obj3.name}";
					}
				}
			}
			if (text != "")
			{
				Debug.LogWarning(text);
			}
			if (text2 != "")
			{
				Debug.LogWarning(text2);
			}
			if (text3 != "")
			{
				Debug.LogWarning(text3);
			}
			if (text4 != "")
			{
				Debug.LogWarning(text4);
			}
			if (text21 != "")
			{
				Debug.LogWarning(text21);
			}
			if (text20 != "")
			{
				Debug.LogWarning(text20);
			}
			string text22 = "";
			foreach (EventDefinition value4 in event_dict.Values)
			{
				if (!value4.MatchesExpansions)
				{
					continue;
				}
				EventLogic eventLogicPrefab2 = value4.EventLogicPrefab;
				if (!(eventLogicPrefab2 == null))
				{
					ExecEffectMiniAnimation componentInChildren = eventLogicPrefab2.GetComponentInChildren<ExecEffectMiniAnimation>();
					MiniAnimCopier componentInChildren2 = eventLogicPrefab2.GetComponentInChildren<MiniAnimCopier>();
					MiniAnimSubstitutor componentInChildren3 = eventLogicPrefab2.GetComponentInChildren<MiniAnimSubstitutor>();
					if (componentInChildren == null && componentInChildren2 == null && componentInChildren3 == null)
					{
						if (text22 == "")
						{
							text22 = "Events with no EXEC:";
						}
						text22 = $"{text22}\n{eventLogicPrefab2.name}";
					}
				}
			}
			if (text22 != "")
			{
				Debug.LogError(text22);
			}
		}
		if (!text5.IsNullOrEmpty())
		{
			Debug.LogError(text5);
		}
		DisplayProgressBar("Finished!", "", 1f);
		ClearProgressBar();
	}
}
