// The game's scenes, built in code as the Unity scene files would hold them: the boot scene (GameLoader and the
// configs) and the scenes GameLoader loads by name. Each scene makes its root objects, inactive; the wiring rule fills
// their fields; then the roots wake in order (Game last, as it initialises the rest in its Awake).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace TribeCodePlayer
{
    /// <summary>The scene's part of a map cell or a pip: its right button opens its side menu. A cell's calls its secondary
    /// action (MapTerrain.SecondaryAction), the menu of the cell's building; a pip's sets the menu on the pip, as the menu
    /// takes a creature (its actions on creatures, and the details of what the pip is and does).</summary>
    public sealed class SideMenuOnRightButton : MonoBehaviour
    {
        void Awake()
        {
            var cell = GetComponent<MapTerrain>();
            GetComponent<RightButtonEvent>().onRightDown += cell != null ? cell.SecondaryAction
                : (Action)(() => { if (Game.I.IsPlayTime()) Game.I.buildingActionMenu.SetTarget(GetComponent<Creature>()); });
        }
    }

    public static class GameScenes
    {
        public const string Boot = "Boot";

        /// <summary>The boot scene's objects: the loader and what it finds with FindObjectOfType.</summary>
        static readonly Type[] bootRoots =
        {
            typeof(GConfig), typeof(DConfig), typeof(TConfig), typeof(PConfig), typeof(FlowConfig), typeof(ConfigRuntimeContainer),
            typeof(PlatformManager), typeof(UnityEngine.EventSystems.EventSystem), typeof(GameLoader),
        };

        /// <summary>Objects that the code finds (MonoSingleton.I, FindObjectOfType, an I set in Awake) rather than holds
        /// in a field. Those whose I Game's Awake reads wake before it, in a scene loaded earlier (Level_World here);
        /// the rest are in Level Main with Game, which wakes first there as its Awake sets Game.I for them.</summary>
        static readonly Type[] worldRoots =
        {
            typeof(GameElementsInfosController), typeof(CustomInfoPanel), typeof(CustomAreaPanel), typeof(ObjectPoolsHandler),
            typeof(UIEventDetails), typeof(AnalyticsHelper), typeof(Grid), typeof(WorldReposition), typeof(GameSpeedHandler),
            typeof(WorldPropsHandler), typeof(ScalePropsHandler), typeof(SkyScreen), typeof(YearController), typeof(ElderDefinitionHandler),
            typeof(HistoryHelper), typeof(CameraMover), typeof(IntroAreaController), typeof(TitleMessagePanel), typeof(TitleScreenButtonsHandler),
            typeof(IntroBonusPropController), typeof(HiResScreenShots), typeof(BalanceHelper), typeof(LabelsHandler),
            typeof(MechanicsHandler), typeof(MetaDefsHandler), typeof(RulesHandler), typeof(VersionChecker), typeof(CameraUnzooming),
            typeof(Eventopedia),
        };

        /// <summary>Level Main's: Game, then what reads Game.I from its first Awake or Update on.</summary>
        static readonly Type[] mainRoots =
        {
            typeof(Game), typeof(DifficultyHandler), typeof(CreaturePicker), typeof(AudioController), typeof(MusicController),
            typeof(CameraIntroController), typeof(InstructionsHandler), typeof(PipsHandler), typeof(DayNightCycle), typeof(DayColorHandler),
            typeof(ConfirmationMessage), typeof(UnlockMessage), typeof(RadialBuildingActionMenu), typeof(UIDynamicDefsAssigned),
            typeof(ResearchChoiceMessage), typeof(NewGameMenu), typeof(SaveSlotsMenu), typeof(CurrentSlotMenu),
            typeof(CreditsMenu), typeof(EndGameMenu), typeof(EndCreditsScreen), typeof(InputEnabler), typeof(UIPredictionsList),
            typeof(PredictionBattleHandler), typeof(UIScalesHandler), typeof(BuildingViewerInfo), typeof(SeaCreator),
            typeof(BuildingsFeedbackContainer), typeof(GodAnimation), typeof(SelectionPrompt), typeof(FrontCoverLayer),
            typeof(InGameSidesUILayer), typeof(UICanvasesMain), typeof(CreaturesRecapMenu), typeof(UnlocksRecapMenu),
            typeof(StaticInput), typeof(PCInputController), typeof(NewsMessage), typeof(AudioListenerMover),
            typeof(ChangelogMessage), typeof(Age.Exploration.ExplorationBarUI),
        };

        static readonly string[] loadedByGameLoader =
        {
            "Level_World", "Level_Topmost", "Level_InGameUI", "Level_FrontCover", "Level_FrontCoverTop", "Level_IntroArea",
            "Level_Audio", "Level Main",
        };

        /// <summary>Puts the scenes in the build, the boot scene first.</summary>
        public static void Register()
        {
            SceneRegistry.Register(Boot, () => Build(bootRoots, BootScene));
            foreach (string name in loadedByGameLoader)
                SceneRegistry.Register(name, name == "Level_World" ? () => Build(worldRoots, WorldScene)
                    : name == "Level Main" ? () => Build(mainRoots, MainScene) : (Action)null);
        }

        /// <summary>Makes the roots, lets the scene set what the rule can't, wires, then wakes them as a scene load
        /// does: all active at once, then Awake and OnEnable in order (the roots wait under an inactive holder, then
        /// leave it inactive, as roots).</summary>
        static void Build(Type[] roots, Action<Dictionary<Type, Component>> setUp)
        {
            GameObject holder = Wiring.NewObject("(loading)", null, false);
            int prefabsBefore = Wiring.Prefabs.Count;
            var made = new Dictionary<Type, Component>();
            foreach (Type type in roots) made[type] = Wiring.NewObject(type.Name, holder.transform).AddComponent(type);
            setUp(made);
            foreach (var c in made.Values) Wiring.WireHierarchy(c.gameObject);
            SetSceneData(holder);
            foreach (GameObject prefab in Wiring.Prefabs.Skip(prefabsBefore)) SetSceneData(prefab);
            SetSceneTexts(holder);
            var rootObjects = holder.transform.Cast<Transform>().Select(t => t.gameObject).ToList();
            var active = rootObjects.Select(go => go.activeSelf).ToList();
            foreach (GameObject go in rootObjects)
            {
                go.SetActive(false);
                go.transform.SetParent(null, false);
            }
            Object.DestroyImmediate(holder);
            SceneRegistry.Wake(rootObjects, active);
        }

        // ---- What the scene files hold beyond the wiring rule ----------------------------------------------------------

        static void BootScene(Dictionary<Type, Component> made)
        {
            // the event system runs the game's input module (it moves the selection on the arrow keys)
            made[typeof(UnityEngine.EventSystems.EventSystem)].gameObject.AddComponent<CustomInputModule>();
            Wiring.NewObject("UI Camera - UnZooming", null).AddComponent<Camera>()
                .gameObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
        }

        const string Defs = "GameElementDefinitions/";

        /// <summary>The data assets that the scene's managers hold in fields, and the values a scene file sets that the
        /// code reads: class, field, value (JSON; an asset as its Resources path).</summary>
        static readonly (Type type, string field, string json)[] sceneData =
        {
            (typeof(MessagePanel), "startHidden", "true"),
            (typeof(EndGameUnlockMenu), "MessagePanel.startHidden", "false"), // its rows are found while it waits out of sight
            (typeof(EventsTreeMenu), "MessagePanel.startHidden", "false"), // its tabs' numbers are found as it first opens
            (typeof(Age.Exploration.ExplorationResultPanelUI), "startHidden", "false"), // its pips are found before it opens
            (typeof(TConfig), "isMainConfig", "true"),
            // a preventable risk's battle is fought on its scale's own UI: the only place the attack meets the defence and
            // the roll is made (else every risk counts as prevented); the roll is judged by the chance that its bar shows
            (typeof(PredictionBattleHandler), "ReuseScaleForBattleUI", "true"),
            (typeof(PredictionBattleHandler), "AttackAndDefenseWeighTheSame", "true"),
            (typeof(EventController), "stubEvent", "'" + Defs + "EventDefinition/Stub'"), // what comes when no event of a class and nature is there
            (typeof(TConfig), "testEvent", "'" + Defs + "EventDefinition/Health_Fever'"), // the designers' event for its test commands
            (typeof(TitleScreenMenuButton), "isEnabledDuringPause", "true"), // it sits in the pause menu
            (typeof(HighscoresScreen), "disableOnHidden", "false"), // its rows are found among its active children
            (typeof(EndCreditsScreen), "disableOnHidden", "false"), // PauseMenu finds it (FindObjectOfType) while it is hidden
            (typeof(UIPip), "CreatureDefinition", "'" + Defs + "CreatureDefinition/Pip'"),
            (typeof(GConfig), "defaultElderDefinition", "'" + Defs + "ElderDefinition/Elder_Matus'"),
            (typeof(GConfig), "enableStartPipTraits", "false"),
            // what each figure of a game's score is worth, in ScoreType's order (a row of the end menu shows only where
            // it is above 0; no domain is vanquished in this game)
            (typeof(GConfig), "ScoreParams", "{multipliers: [1, 10, 10, 1, 10, 10, 0, 1000, 1000]}"),
            // the in-game tutorial's sections: the first game's start marks them done (a building acts only after Start1)
            (typeof(GConfig), "enableTutorialInGame", "true"),
            // a building's next turn of production is reserved each day (CheckReservingProduction) and only a commit clears it
            (typeof(GConfig), "spendOnCommit", "true"),
            // the food apart from the buildings (foodSeparatedFromBuildings): a dwelling may grow while it has room
            // (CheckGenerationStep_CouldProcreate; else a cooldown that only self-growing dwellings count down)
            (typeof(GConfig), "newFoodMechanics", "true"),
            (typeof(GConfig), "baseTerrainDef", "'" + Defs + "TerrainDefinition/Plains'"),
            (typeof(GConfig), "grassLayer", Layer("Grass", 0.5f)),
            (typeof(GConfig), "forestLayer", Layer("Forest", 0.6f)),
            (typeof(GConfig), "mountainLayer", Layer("Mountain", 0.68f)),
            (typeof(GConfig), "lakeLayer", Layer("Lake", 0.7f)),
            (typeof(GConfig), "wetlandsLayer", Layer("Wetlands", 0.72f)),
            (typeof(PConfig), "StartingResources", "{value: [{def: '" + Defs + "ResourceType/FoodBasic', number: 10}, {def: '" + Defs + "ResourceType/Wood', number: 6}]}"),
            (typeof(PipsHandler), "handymanJobDefinition", "'" + Defs + "JobDefinition/Job_Handyman'"),
            (typeof(PipsHandler), "builderJobDefinition", "'" + Defs + "JobDefinition/Job_Builder'"),
            (typeof(PipsHandler), "planterJobDefinition", "'" + Defs + "JobDefinition/Job_Planter'"),
            (typeof(PipsHandler), "defaultRaceDef", "'" + Defs + "RaceDefinition/Race_Pipo'"),
            (typeof(PipsHandler), "defaultClassDef", "'" + Defs + "ClassDefinition/Class_Worker'"),
            (typeof(PipsHandler), "middleClassDef", "'" + Defs + "ClassDefinition/Class_Bourgeois'"),
            (typeof(ResourcesHandler), "pipResourceType", "'" + Defs + "ResourceType/Pip'"),
            (typeof(ResourcesHandler), "blankResourceType", "'" + Defs + "ResourceType/Blank'"),
            (typeof(ResourcesHandler), "orResourceType", "'" + Defs + "ResourceType/Or'"),
            (typeof(ResourcesHandler), "unknownResourceType", "'" + Defs + "ResourceType/Unknown'"),
            (typeof(ResourcesHandler), "elderResourceType", "'" + Defs + "ResourceType/Elder'"),
            (typeof(ResourcesHandler), "scienceResourceType", "'" + Defs + "ResourceType/Science'"),
            (typeof(ResearchHandler), "scienceResourceType", "'" + Defs + "ResourceType/Science'"),
            (typeof(ResourcesHandler), "noFoodResourceType", "'" + Defs + "ResourceType/NoFood'"),
            (typeof(ResourcesHandler), "hitpointResourceType", "'" + Defs + "ResourceType/Hitpoint'"),
            (typeof(ResourcesHandler), "foodTraits", "['" + Defs + "TraitDefinition/ResourceTraits/FoodBasic']"),
            (typeof(CreaturesHandler), "pipoTrait", "'" + Defs + "TraitDefinition/CreatureTraits/Pipo_CreatureTrait'"),
            (typeof(CreaturesHandler), "workerTrait", "'" + Defs + "TraitDefinition/CreatureTraits/Worker_CreatureTrait'"),
            (typeof(CreaturesHandler), "farmAnimalTrait", "'" + Defs + "TraitDefinition/CreatureTraits/FarmAnimal_CreatureTrait'"),
            (typeof(CreaturesHandler), "animalTrait", "'" + Defs + "TraitDefinition/CreatureTraits/Animal_CreatureTrait'"),
            (typeof(CreaturesHandler), "machineTrait", "'" + Defs + "TraitDefinition/CreatureTraits/Machine_CreatureTrait'"),
            (typeof(CreaturesHandler), "childTrait", "'" + Defs + "TraitDefinition/CreatureTraits/Child_CreatureTrait'"),
            (typeof(CreaturesHandler), "elderTrait", "'" + Defs + "TraitDefinition/CreatureTraits/Elder_CreatureTrait'"),
            (typeof(CreaturesHandler), "soulTrait", "'" + Defs + "TraitDefinition/CreatureTraits/Soul_CreatureTrait'"),
            (typeof(TraitsHandler), "CrNoFood", "'" + Defs + "TraitDefinition/CreatureTraits/NoFood_CreatureTrait'"),
            (typeof(TraitsHandler), "CrNoMixRace", "'" + Defs + "TraitDefinition/CreatureTraits/NoMixRace_CreatureTrait'"),
            (typeof(TraitsHandler), "CrNoHousing", "'" + Defs + "TraitDefinition/CreatureTraits/NoHousing_CreatureTrait'"),
            (typeof(TraitsHandler), "CrNoDeath", "'" + Defs + "TraitDefinition/CreatureTraits/NoDeath_CreatureTrait'"),
            (typeof(TraitsHandler), "CrNoGrowth", "'" + Defs + "TraitDefinition/CreatureTraits/NoGrowth_CreatureTrait'"),
            (typeof(TraitsHandler), "CrNoWork", "'" + Defs + "TraitDefinition/CreatureTraits/NoWork_CreatureTrait'"),
            (typeof(TraitsHandler), "CrSkilled", "'" + Defs + "TraitDefinition/CreatureTraits/Skilled_CreatureTrait'"),
            (typeof(TraitsHandler), "CSSCanWork", "'" + Defs + "TraitDefinition/CSSTraits/CanWork_CSSTrait'"),
            (typeof(TraitsHandler), "CSSDoubleMalus", "'" + Defs + "TraitDefinition/CSSTraits/DoubleMalus_CSSTrait'"),
            (typeof(TraitsHandler), "CSSNoFood", "'" + Defs + "TraitDefinition/CSSTraits/NoFood_CSSTrait'"),
            (typeof(TraitsHandler), "CSSWorkBonus", "'" + Defs + "TraitDefinition/CSSTraits/WorkBonus_CSSTrait'"),
            (typeof(TraitsHandler), "CropTrait", "'" + Defs + "TraitDefinition/BuildingTraits/Crop_BuildingTrait'"),
            (typeof(SpecialStatesHandler), "HomelessCSS", "'" + Defs + "CreatureSpecialStateDefinition/CSS_Homeless'"),
            (typeof(SpecialStatesHandler), "SettlingCSS", "'" + Defs + "CreatureSpecialStateDefinition/CSS_Settling'"),
            (typeof(SpecialStatesHandler), "HungryCSS", "'" + Defs + "CreatureSpecialStateDefinition/CSS_Hungry'"),
            (typeof(SpecialStatesHandler), "HungryStunnedCSS", "'" + Defs + "CreatureSpecialStateDefinition/CSS_HungryStunned'"),
            (typeof(SpecialStatesHandler), "ChildCSS", "'" + Defs + "CreatureSpecialStateDefinition/CSS_Child'"),
            (typeof(SpecialStatesHandler), "AbandonedBSS", "'" + Defs + "BuildingSpecialStateDefinition/BSS_Abandoned'"),
            (typeof(SpecialStatesHandler), "OffSeasonBSS", "'" + Defs + "BuildingSpecialStateDefinition/BSS_OffSeason'"),
            (typeof(SpecialStatesHandler), "UnreachableBSS", "'" + Defs + "BuildingSpecialStateDefinition/BSS_Unreachable'"),
            (typeof(YearController), "grassTerrainDefinition", "'" + Defs + "TerrainDefinition/Grass'"),
            (typeof(YearController), "forestTerrainDefinition", "'" + Defs + "TerrainDefinition/Forest'"),
            (typeof(YearController), "highlyFertileTerrainDefinition", "'" + Defs + "TerrainDefinition/HighlyFertile'"),
            (typeof(YearController), "seasonTrait", "'" + Defs + "TraitDefinition/EventTraits/Event_Tag_Season'"),
            (typeof(YearController), "initialSeasonEvent", "'" + Defs + "EventDefinition/Season_Start'"),
            (typeof(YearController), "newYearEvent", "'" + Defs + "EventDefinition/NewYear'"),
            (typeof(YearController), "seasonDatas", "[" + string.Join(", ", new[] { "SPRING", "SUMMER", "AUTUMN", "WINTER", "APOCALYPSE" }.Select(s => "{season: '" + s + "'}")) + "]"),
            (typeof(ScaleTargetValueCollection), "BootstrapClass", "'EventClasses/Health'"),
            (typeof(ScaleTargetValueCollection), "SecondClass", "'EventClasses/Serenity'"),
            (typeof(ScaleTargetValueCollection), "BossClass", "'EventClasses/Nature'"),
            (typeof(ScaleTargetValueCollection), "scaleCurves", "[" + string.Join(", ", new[] { "Health", "Serenity", "Heat", "Cold", "Nature" }.Select(Rising)) + "]"),
            (typeof(EventController), "SerenityClass", "'EventClasses/Serenity'"),
            (typeof(EventController), "HeatClass", "'EventClasses/Heat'"),
            (typeof(EventController), "ColdClass", "'EventClasses/Cold'"),
            (typeof(ResearchRandomizer), "completeTier0", "'ResearchTiers/Tier0'"),
            (typeof(ResearchHandler), "researchTiers", "[" + string.Join(", ", Enumerable.Range(1, 14).Select(i => "'ResearchTiers/Tier" + i + "'")) + "]"),
            (typeof(MusicController), "titleTrack", "'Music/Title'"),
            (typeof(MusicController), "gameTracks", "['Music/Game', 'Music/Game2', 'Music/GameApocalypse']"), // the last for the apocalypse
            (typeof(MusicController), "loungeTrack", "'Music/Lounge'"),
            (typeof(MusicController), "apocalypseTrack", "'Music/Apocalypse'"),
            (typeof(MusicController), "pauseTrack", "'Music/Pause'"),
        };

        /// <summary>The localization keys that the scene's texts carry (their uGUILocalization), by the text's path.</summary>
        static readonly (string path, string key)[] sceneTexts =
        {
            ("TitleMessagePanel/TitleScreenButtonsHandler/playButton/textUINew", "title_play"),
            ("TitleMessagePanel/TitleScreenButtonsHandler/newGameButton/textUINew", "title_new_game"),
            ("TitleMessagePanel/TitleScreenButtonsHandler/deleteGameButton/textUINew", "title_delete_game"),
            ("TitleMessagePanel/TitleScreenButtonsHandler/creditsButton/textUINew", "title_credits"),
            ("TitleMessagePanel/TitleScreenButtonsHandler/changelogButton/textUINew", "title_changelog"),
            ("TitleMessagePanel/TitleScreenButtonsHandler/newsButton/textUINew", "title_news"),
            ("TitleMessagePanel/TitleScreenButtonsHandler/optionsButton/textUINew", "title_options"),
            ("TitleMessagePanel/TitleScreenButtonsHandler/quitButton/textUINew", "title_quit"),
            ("ChangelogMessage/textUI", "changelog"),
            ("CreditsMenu/textUI", "credits"),
        };

        static void SetSceneTexts(GameObject scene)
        {
            foreach (var (path, key) in sceneTexts)
            {
                Transform t = scene.transform.Find(path);
                if (t != null) (t.GetComponent<Cat.Localization.uGUILocalization>() ?? t.gameObject.AddComponent<Cat.Localization.uGUILocalization>()).key = key;
            }
        }

        /// <summary>A scale's target over the game, rising from none to the most.</summary>
        static string Rising(string scale)
        {
            return "{scale: '" + Defs + "ScaleDefinition/" + scale + "', curve: {curve: {m_Curve: [{time: 0, value: 0, outTangent: 1}, {time: 1, value: 1, inTangent: 1}]}}}";
        }

        static string Layer(string terrain, float threshold)
        {
            return "{TerrainDef: '" + Defs + "TerrainDefinition/" + terrain + "', enabled: true, randomPhase: true, freq: {x: 0.12, y: 0.12}, threshold: "
                + threshold.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
        }

        /// <summary>Sets the scene data on the objects of each class in a scene being built.</summary>
        static void SetSceneData(GameObject scene)
        {
            foreach (var (type, field, json) in sceneData)
                foreach (var c in scene.GetComponentsInChildren(type, true))
                {
                    // "Other.field": the field of the Other component on the same object
                    string[] names = field.Split('.');
                    Component target = names.Length == 1 ? c : c.GetComponents<Component>().First(o => o.GetType().Name == names[0]);
                    AssetFiles.Overwrite(target, "{" + names[^1] + ": " + json + "}");
                }
        }

        static T Get<T>(Dictionary<Type, Component> made) where T : Component { return (T)made[typeof(T)]; }

        static T Asset<T>(string path) where T : Object
        {
            return Resources.Load<T>(path) ?? throw new InvalidOperationException("no " + typeof(T).Name + " at Resources/" + path);
        }

        /// <summary>A prefab carrying T, wired (after what the scene sets on it): what the code instantiates.</summary>
        static GameObject Prefab<T>(string name, Action<T> setUp = null) where T : Component
        {
            GameObject go = Wiring.NewObject(name, null, false);
            T component = go.AddComponent<T>();
            setUp?.Invoke(component);
            Wiring.WireHierarchy(go);
            Wiring.MakePrefab(go);
            go.SetActive(true);
            return go;
        }

        /// <summary>n new children of an object, for an array that the code fills by index.</summary>
        static Transform[] Children(Component parent, string name, int n)
        {
            return Enumerable.Range(0, n).Select(i => Wiring.NewObject(name + i, parent.transform).transform).ToArray();
        }

        static void WorldScene(Dictionary<Type, Component> made)
        {
            // the Agepedia: its list, a row a definition, each an entry button that shows the definition's details; its
            // search field; the elder beside the details, its two animations of two blank frames each (art left out)
            var agepedia = Get<Eventopedia>(made);
            agepedia.ListView = Wiring.NewObject("ListView", agepedia.transform).AddComponent<RecyclingListView>();
            agepedia.ListView.ChildPrefab = Prefab<RecyclingListViewItem>("listInstance", row => row.gameObject.AddComponent<EventopediaListInstance>())
                .GetComponent<RecyclingListViewItem>();
            Wiring.NewObject("searchAgepediaUI", agepedia.transform).AddComponent<SearchAgepediaUI>();
            agepedia.description = Wiring.NewObject("description", agepedia.transform).AddComponent<EventopediaDescription>();
            var elder = agepedia.description.elder = Wiring.NewObject("elder", agepedia.description.transform).AddComponent<EventopediaElder>();
            elder.ssAnimator = elder.gameObject.AddComponent<SpriteSwapAnimator>();
            elder.ssAnimator.animations = new[] { "Yell", "Idle" }.Select(name => Wiring.NewObject(name, elder.transform).AddComponent<SpriteSwapAnimation>()).ToArray();
            foreach (SpriteSwapAnimation animation in elder.ssAnimator.animations)
            {
                animation.animationName = animation.name;
                animation.frames = new Sprite[2];
            }
            // the event's details float beside the prediction the pointer is over (UIPrediction.Enter places them)
            Get<UIEventDetails>(made).gameObject.AddComponent<Hoverer>();
            // the pools the editor filled ("Refill All"), one a prefab (a trait's with the fitter TraitsAreaUI triggers on it)
            Get<ObjectPoolsHandler>(made).RegeneratePool(Prefab<TraitGUI>("TraitUI", trait => trait.gameObject.AddComponent<ActualContentFitter>()), 10, PoolGenerationPhase.Editor);
            Transform world = Get<WorldReposition>(made).transform;
            Get<Grid>(made).transform.SetParent(world, false);
            Wiring.NewObject("SideMists", world).AddComponent<SideMistsController>();
            var map = Get<Grid>(made).gameObject.AddComponent<MapController>();
            map.terrainPrefab = Prefab<MapTerrain>("terrainPrefab");
            // a building's shell, its sprites with the shade and the construction's structure: the cell adds the Building
            map.buildingPrefab = Prefab<BuildingSpriteFeedback>("buildingPrefab", sprites =>
            {
                Wiring.NewObject("ShadeSprite", sprites.transform).AddComponent<SpriteRenderer>();
                Wiring.NewObject("wipStructure", sprites.transform).AddComponent<BuildingWipStructure>();
            });
            // a map cell takes the pointer: hovering shows it (and plans a placement there), a click acts on it
            var cell = map.terrainPrefab.GetComponent<MapTerrain>();
            var pointer = map.terrainPrefab.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            foreach (var (id, method) in new[] { (UnityEngine.EventSystems.EventTriggerType.PointerEnter, nameof(MapTerrain.Enter)),
                (UnityEngine.EventSystems.EventTriggerType.PointerExit, nameof(MapTerrain.Exit)), (UnityEngine.EventSystems.EventTriggerType.PointerClick, nameof(MapTerrain.PrimaryAction)) })
            {
                var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = id };
                entry.callback.AddPersistentListener(cell, method);
                pointer.triggers.Add(entry);
            }
            // and its right button (the game's RightButtonEvent, on the secondary action's key) opens its side menu of actions
            map.terrainPrefab.AddComponent<RightButtonEvent>();
            map.terrainPrefab.AddComponent<SideMenuOnRightButton>();
            // a dotted line's dot (the prophecy tree's links between chained events) is an image
            Get<GameElementsInfosController>(made).dotUIPrefab = Prefab<FloatingUIElement>("dotUIPrefab", dot => dot.gameObject.AddComponent<UnityEngine.UI.Image>()).GetComponent<FloatingUIElement>();
            // a building's feedback finds its production arrow and its warning by name
            Get<GameElementsInfosController>(made).buildingFeedbackPrefab = Prefab<BuildingFeedback>("buildingFeedbackPrefab", feedback =>
            {
                var area = Wiring.NewObject("ProductionArea", feedback.transform);
                Wiring.NewObject("DynamicProductionArrowPopUp", area.transform).AddComponent<DynamicProductionArrowPopUp>();
                // the pop-ups of what it takes in and gives out (two each), under their containers
                foreach (var pivot in new[] { feedback.inResourcesPivotTr = Wiring.NewObject("inResourcesPivotTr", feedback.transform).transform,
                    feedback.outResourcesPivotTr = Wiring.NewObject("outResourcesPivotTr", feedback.transform).transform })
                {
                    pivot.gameObject.AddComponent<ContainerPopUp>();
                    foreach (Transform popUp in Children(pivot, "resourcePopUp", 2))
                        popUp.gameObject.AddComponent<ResourcePopUpInOut>().gameObject.AddComponent<OutputArrowPopUp>();
                }
                // its workers' icons, shown up to the building's needed workers (the code clamps them to five at most)
                var workers = Wiring.NewObject("assignedPipoPopUp", feedback.transform).AddComponent<AssignedPipoPopUp>();
                workers.icons = Children(workers, "workerUI", 5).Select(t => t.gameObject.AddComponent<WorkerUI>()).ToArray();
                var warning = Wiring.NewObject("WarningPopUp", feedback.transform).AddComponent<WarningPopUp>();
                Wiring.NewObject("contextualButton", warning.transform).AddComponent<WarningPopUpContextualButton>();
            }).GetComponent<BuildingFeedback>();
            // the roads drawn between buildings, a sprite each
            Wiring.NewObject("roadController", map.transform).AddComponent<RoadController>().roadPrefab = Prefab<SpriteRenderer>("roadPrefab");
            map.outerMapTerrains = Children(map, "outerMapTerrain", 4).Select(t => t.gameObject.AddComponent<MapOuterTerrain>()).ToArray();
            foreach (Direction side in new[] { Direction.N, Direction.E, Direction.S, Direction.W })
                Wiring.NewObject("outerBorder" + side, world).AddComponent<OuterBorderCreator>().side = side;
            var area = Get<CustomAreaPanel>(made);
            area.vLayoutGOs = Children(area, "vLayout", 3).Select(t => t.gameObject).ToList();
            // the title panel holds the title's logo and buttons
            var title = Get<TitleMessagePanel>(made);
            var logo = Wiring.NewObject("logoTweenController", title.transform).AddComponent<LogoTweenController>();
            title.logoTweenController = logo;
            logo.sequencers = Children(logo, "sequencer", 4).Select(t => t.gameObject.AddComponent<TweenSequencer>()).ToArray();
            Get<TitleScreenButtonsHandler>(made).transform.SetParent(title.transform, false);
            // the title's buttons that nothing holds: the credits, the changelog, the news, the options and the quit (asking
            // first); the title is paused, and the news button, unlike the others, does not enable itself during the pause
            var titleButtons = Get<TitleScreenButtonsHandler>(made).transform;
            Wiring.NewObject("creditsButton", titleButtons).AddComponent<CreditsMenuButton>();
            Wiring.NewObject("changelogButton", titleButtons).AddComponent<ChangelogMenuButton>().mainMenu = true;
            Wiring.NewObject("newsButton", titleButtons).AddComponent<NewsMenuButton>().isEnabledDuringPause = true;
            Wiring.NewObject("optionsButton", titleButtons).AddComponent<OptionsMenuButton>().mainMenu = true;
            Wiring.NewObject("quitButton", titleButtons).AddComponent<QuitMenuButton>().isTitleQuit = true;
        }

        static void MainScene(Dictionary<Type, Component> made)
        {
            Get<DifficultyHandler>(made).difficulties = Enum.GetValues(typeof(DifficultyChoice)).Cast<DifficultyChoice>()
                .Where(d => d < DifficultyChoice.TUTORIAL).Select(d => Asset<DifficultyData>("Difficulties/" + d)).ToArray();
            // the changelog's and the credits' texts, the panels' own
            Wiring.NewObject("textUI", Get<ChangelogMessage>(made).transform).AddComponent<TextUI>();
            Wiring.NewObject("textUI", Get<CreditsMenu>(made).transform).AddComponent<TextUI>();
            // the side menu's button, a template in it that its buttons copy beside it (the code hides it)
            var sideMenu = Get<RadialBuildingActionMenu>(made);
            (sideMenu.btnPrefab = Wiring.NewObject("btnPrefab", sideMenu.transform)).AddComponent<SideActionButton>();
            var intro = Get<CameraIntroController>(made);
            intro.introPhaseGos = Children(intro, "introPhase", Enum.GetValues(typeof(CameraIntroController.IntroPhase)).Length).Select(t => t.gameObject).ToArray();
            // where the camera stands for each phase: the logo and title where it starts, the menus on the sea below (the game
            // slot, then the new game: the camera arrives after the menu opens), the credits lower, the village lowest, the sky
            // above (LOGO, TITLE, NEWGAME, LEVEL, SKY, CREDITS, SaveSlots, CurrentGameSlot)
            float[] heights = { 0, 0, -20, -30, 10, -25, -10, -10 };
            for (int i = 0; i < heights.Length; i++) intro.introPhaseGos[i].transform.position = new Vector3(0, heights[i], 0);
            var newGame = Get<NewGameMenu>(made);
            Wiring.NewObject("enterPlayerNameGui", newGame.transform).AddComponent<EnterPlayerNameGUI>();
            // a tab a difficulty, as the highscores list them (the hardest opens with the elder's mastery, else falls back to the one below)
            newGame.DifficultyTabs = Wiring.NewObject("DifficultyTabs", newGame.transform).AddComponent<DifficultyTabs>();
            newGame.DifficultyChoiceUIs = Enum.GetValues(typeof(DifficultyChoice)).Cast<DifficultyChoice>().Where(d => d <= DifficultyChoice.VERYHARD).Select(d =>
            {
                var tab = Wiring.NewObject(d.ToString(), newGame.DifficultyTabs.transform).AddComponent<DifficultyChoiceUI>();
                tab.difficulty = d;
                return tab;
            }).ToArray();
            newGame.BelowMasteryDifficultyChoiceUI = newGame.DifficultyChoiceUIs.First(t => t.difficulty == DifficultyChoice.HARDER);
            // the predictions bar's slots for the running weather, season and minor event
            var predictions = Get<UIPredictionsList>(made);
            UIPrediction Running(string name)
            {
                var ui = Wiring.NewObject(name, predictions.transform).AddComponent<UIPrediction>();
                ui.ActiveEventPrediction = true;
                return ui;
            }
            predictions.activeWeatherUI = Running("activeWeatherUI");
            predictions.activeSeasonUI = Running("activeSeasonUI");
            predictions.activeMinorUI = Running("activeMinorUI");
            Game game = Get<Game>(made);
            game.gameObject.AddComponent<PassTurnController>();
            // the creatures' part of each special action, a child named after the action (NONE the generic one); their
            // mini animations (art) are left out, so each does the action's work without one
            var specialActions = game.specialCreatureActionLibrary = Wiring.NewObject("specialCreatureActionLibrary", game.transform).AddComponent<SpecialCreatureActionLibrary>();
            foreach (WorkAction action in Enum.GetValues(typeof(WorkAction)).Cast<WorkAction>().Where(a => a != WorkAction.MAX))
                Wiring.NewObject(action.ToString(), specialActions.transform).AddComponent<MiniAnims_SpecialCreatureAction>();
            var creatures = Wiring.NewObject("creaturesHandler", game.transform).AddComponent<CreaturesHandler>();
            game.creaturesHandler = creatures;
            creatures.pipoPrefab = Prefab<Pipo>("pipoPrefab");
            creatures.pipoPrefab.gameObject.AddComponent<RightButtonEvent>();
            creatures.pipoPrefab.gameObject.AddComponent<SideMenuOnRightButton>();
            creatures.elderPrefab = Prefab<Elder>("elderPrefab");
            creatures.animalPrefab = Prefab<FarmAnimal>("animalPrefab");
            creatures.machinePrefab = Prefab<Creature>("machinePrefab");
            creatures.creaturePrefab = Prefab<Creature>("creaturePrefab");
            var research = game.researchTree = Wiring.NewObject("researchTree", game.transform).AddComponent<ResearchTree>();
            // the research tree's empty place, which keeps a tier's free slots in its columns
            research.instanceEmptyPrefab = Prefab<ResearchTreeInstance_Empty>("instanceEmptyPrefab");
            // its section (the tree finds it among its children), scrolled by a bar that the tree sets back to the top
            var section = Wiring.NewObject("ResearchTreeSection", research.transform).AddComponent<ResearchTreeSection>();
            Wiring.NewObject("Scrollbar", Wiring.NewObject("ScrollRect", section.transform).AddComponent<UnityEngine.UI.ScrollRect>().transform)
                .AddComponent<UnityEngine.UI.Scrollbar>();
            // its section's tab (SetSection selects it when the tree opens on a chosen research)
            research.sectionsTabGroup = Wiring.NewObject("sectionsTabGroup", research.transform).AddComponent<TabButtonsGroup>();
            Wiring.NewObject("sectionTab", research.sectionsTabGroup.transform).AddComponent<TabButton>();
            // and its close button, as a message panel has
            Wiring.NewObject("closeButton", research.transform).AddComponent<CloseMessageMenuButton>();
            // a scale's crisis animation (crisis_<scale>), which the prediction's battle performs and reverts by name
            game.CustomEventAnimationsHandler = Wiring.NewObject("CustomEventAnimationsHandler", game.transform).AddComponent<CustomEventAnimationsHandler>();
            foreach (ScaleDefinition scale in Resources.LoadAll<ScaleDefinition>(Defs + "ScaleDefinition"))
                Wiring.NewObject("crisis_" + scale.name.ToLower(), game.CustomEventAnimationsHandler.transform).AddComponent<StartSequenceGeneralAnimation>();
            game.guiMain = Wiring.NewObject("guiMain", game.transform);
            // the gauge of the next unlock sits in a panel that hides and shows it
            var unlocksPanel = Wiring.NewObject("unlocksPanel", game.guiMain.transform).AddComponent<HidingMenuHandler>();
            game.GetComponent<PassTurnController>().unlockGaugeUI = Wiring.NewObject("unlockGaugeUI", unlocksPanel.transform).AddComponent<UnlockGaugeUI>();
            // the passing turn's phase is written under a pivot that shows it while the turn passes
            var day = game.dayTimeAnimation = Wiring.NewObject("dayTimeAnimation", game.transform).AddComponent<DayTimeAnimation>();
            day.phaseTextPivot = Wiring.NewObject("phaseTextPivot", day.transform);
            day.phaseText = Wiring.NewObject("phaseText", day.phaseTextPivot.transform).AddComponent<TextUI>();
            // the cutscenes' talking instances sit under the tutorial controller, which shows them in the tutorial message
            var tutorial = Wiring.NewObject("tutorialController", game.transform).AddComponent<TutorialController>();
            game.tutorialController = tutorial;
            var cutscenes = Wiring.NewObject("GameCutscenesHandler", game.transform).AddComponent<GameCutscenesHandler>();
            game.GameCutscenesHandler = cutscenes;
            TutorialInstance Talking(string name, GameDefinitionType speaker)
            {
                var instance = Wiring.NewObject(name, tutorial.transform).AddComponent<TutorialInstance>();
                instance.TalkingDefinitionType = speaker;
                instance.loneTutorial = true; // shown one at a time by the cutscenes
                return instance;
            }
            cutscenes.gameIntroTutorialInstance = Talking("gameIntro", default); // the narrator
            cutscenes.elderTalkingTutorialInstance = Talking("elderTalking", GameDefinitionType.ElderDefinition);
            cutscenes.pipTalkingTutorialInstance = Talking("pipTalking", GameDefinitionType.PipDefinition);
            cutscenes.scaleTalkingTutorialInstance = Talking("scaleTalking", GameDefinitionType.ScaleDefinition);
            // the prophecy's lessons in the vision, which the cutscene finds by name
            foreach (string lesson in new[] { "tutorial_prophecy_day", "tutorial_prophecy_event", "tutorial_prophecy_doom" }) Talking(lesson, default);
            // the in-game tutorial's steps, which the game shows by name, each alone: the elder's words (the key of its name),
            // closed by the advance button, or, for the first placement's, once the building is placed
            foreach (string step in new[] { "tutorial_intro_start", "tutorial_intro_building_placed", "tutorial_memories_pre", "tutorial_build_type",
                "tutorial_growth_intro1", "tutorial_research_building", "tutorial_evPrediction_predictionUI", "tutorial_evPrediction_openResearch",
                "tutorial_evFirstOmen_arrival", "tutorial_evRisk_appears" })
                Talking(step, GameDefinitionType.ElderDefinition).tutorialTrigger = step.EndsWith("_placed") ? TutorialTrigger.Building_Placed : TutorialTrigger.None;
            // the hints' frame: a hint shows in its pivot (found by name), with its number, its title and the buttons to
            // the next hint (the last closes the frame) and the one before
            var hints = Get<InstructionsHandler>(made);
            var hintFrame = hints.tutorialFramePanel = Wiring.NewObject("tutorialFramePanel", hints.transform).AddComponent<MessagePanel>();
            // closed, it waits active on the hidden canvas: the hint last shown stays in it, and the next opening hides the
            // hints left there first, which an inactive frame would keep from hiding (they would show again with the next)
            hintFrame.disableOnHidden = false;
            Wiring.NewObject("InstructionsPivot", hintFrame.transform);
            hints.tutorialNumberTextUI = Wiring.NewObject("tutorialNumberTextUI", hintFrame.transform).AddComponent<TextUI>();
            hints.tutorialTitleTextUI = Wiring.NewObject("tutorialTitleTextUI", hintFrame.transform).AddComponent<TextUI>();
            hints.NextButton = Wiring.NewObject("NextButton", hintFrame.transform).AddComponent<ActionButton>();
            hints.PrevButton = Wiring.NewObject("PrevButton", hintFrame.transform).AddComponent<ActionButton>();
            tutorial.globalSkipButtonGO = Wiring.NewObject("tutorialSkipButton", game.guiMain.transform).AddComponent<SkipButton>().gameObject;
            Wiring.NewObject("tutorialMessage", game.guiMain.transform).AddComponent<TutorialMessage>();
            made[typeof(SelectionPrompt)].gameObject.AddComponent<GameUIElement>(); // the prompt the tutorial message shows and hides
            // the loading layer's curtain (a lost game's end closes it on the elder)
            var input = Get<InputEnabler>(made);
            input.hideBelowLayers = new[] { InputEnabler.InputLayer.LOADING };
            input.hideBelowPanels = new[] { Wiring.NewObject("siparioLoading", input.transform).AddComponent<SiparioPanelController>() };
            game.MainCamera = Wiring.NewObject("MainCamera", game.transform).AddComponent<Camera>();
            game.MainCamera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
            game.cameraResizer = Wiring.NewObject("cameraResizer", game.transform).AddComponent<CameraResizer>();
            game.cameraResizer.camerasToZoom = new[] { game.MainCamera };
            // the scales' "more predictions" float, one for all, in the game's GUI: a hidden scale's object is inactive, and
            // the float is found with GetComponentInChildren when the scales reset (ClearGame)
            var morePredictions = Wiring.NewObject("morePredictionsUI", game.guiMain.transform).AddComponent<MoveFloatHandler>();
            // a scale's threat: a tick a point up to the highest (Config.MAX_SCALE_VALUE), told by the scale's hover
            Get<UIScalesHandler>(made).uiScaleBalancePrefab = Prefab<UIScaleBalance>("uiScaleBalancePrefab", b =>
            {
                b.morePredictionsUI = morePredictions;
                b.scaleTicksPivotTr = Wiring.NewObject("scaleTicksPivotTr", b.transform).transform;
                foreach (Transform tick in Children(b.scaleTicksPivotTr, "scaleTick", Config.MAX_SCALE_VALUE)) tick.gameObject.AddComponent<UIScaleTick>();
                b.onHoverTooltipTexts = new[] { b.gameObject.AddComponent<OnHoverTooltipText>() };
                // a risk's battle: its UI (hidden until then) holds the roll's button, shown while the roll waits for a click;
                // the scale is a focus group, focused for the roll
                b.BattleUI = Wiring.NewObject("BattleUI", b.transform);
                b.rollButton = Wiring.NewObject("rollButton", b.BattleUI.transform, false).AddComponent<ActionButton>();
                b.gameObject.AddComponent<SelectableFocusGroup>();
            }).GetComponent<UIScaleBalance>();
            // the scales sit in a row that lays them out (a risk's battle stops the layout while its scale moves out of it)
            var scaleUIs = Wiring.NewObject("scaleUIs", Get<UIScalesHandler>(made).transform);
            scaleUIs.AddComponent<UnityEngine.UI.ContentSizeFitter>();
            scaleUIs.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
            Get<UIScalesHandler>(made).uiScaleBalancePrefab.transform.SetParent(scaleUIs.transform, false);
            // the build menu's buttons and columns, cloned from prefabs by a generic GetOrAdd<T>
            var viewer = game.buildingViewer = Wiring.NewObject("buildingViewer", game.transform).AddComponent<SimplerBuildingViewer>();
            viewer.buildingType1ButtonPrefab = Prefab<BuildingViewer_BuildingType1Button>("buildingType1ButtonPrefab");
            viewer.buildingType2ButtonPrefab = Prefab<BuildingViewer_BuildingType2Button>("buildingType2ButtonPrefab");
            viewer.buildingColumnPrefab = Prefab<BuildingViewer_BuildingColumn>("buildingColumnPrefab");
            viewer.buildingButtonPrefab = Prefab<BuildingViewer_BuildingButton>("buildingButtonPrefab");
            // the arrived event's panel, a focus group (the input focuses it while shown), with its details below it (found
            // among its active children)
            game.eventGui = Wiring.NewObject("eventGui", game.transform).AddComponent<ArrivedEventUI>();
            game.eventGui.gameObject.AddComponent<SelectableFocusGroup>();
            Wiring.NewObject("UIArrivedEventDetails", game.eventGui.transform).AddComponent<UIArrivedEventDetails>();
            // the apocalypse's effect, a compound of particles (the cutscenes remove it through its SpecialFX)
            game.specialFXHandler = Wiring.NewObject("specialFXHandler", game.transform).AddComponent<SpecialFXHandler>();
            game.specialFXHandler.apocalypseFX = Prefab<FXNoLogic>("apocalypseFX");
            // a scale's sparkles, which a scale's floating popup tints with its colour (FloatingPopUp.SpawnSparkle)
            game.specialFXHandler.scaleSparkleFX = Prefab<ScaleSparkleParticles>("scaleSparkleFX");
            // the prophecy: its page tabs (the first, selected, which the menu clones for the others, numbering them from II;
            // a roman number in each, the first's I)
            var tree = game.EventsTreeMenu = Wiring.NewObject("EventsTreeMenu", game.transform).AddComponent<EventsTreeMenu>();
            tree.tabGroupPages = Wiring.NewObject("tabGroupPages", tree.transform).AddComponent<TabButtonsGroup>();
            tree.tabGroupPages.currentSelection = Wiring.NewObject("page", tree.tabGroupPages.transform).AddComponent<TabButton>();
            Wiring.NewObject("number", tree.tabGroupPages.currentSelection.transform).AddComponent<TMPro.TextMeshProUGUI>().text = "I";
            // its lists' tabs, by their place in the group (HandleTabSelection): the first, selected, shows neither list, the
            // second the elder's traits (shown only with the prophecy's powers), the third the branching list
            tree.tabGroup = Wiring.NewObject("tabGroup", tree.transform).AddComponent<TabButtonsGroup>();
            tree.tabGroup.currentSelection = Wiring.NewObject("noListButton", tree.tabGroup.transform).AddComponent<TabButton>();
            tree.elderTraitsButton = Wiring.NewObject("elderTraitsButton", tree.tabGroup.transform).AddComponent<TabButton>();
            Wiring.NewObject("branchingListButton", tree.tabGroup.transform).AddComponent<TabButton>();
            // each list in its panel, away (inactive) until its tab shows it
            tree.elderTraitsPanel = Wiring.NewObject("elderTraitsPanel", tree.transform).AddComponent<UIPanel>();
            tree.elderTraitsUI = Wiring.NewObject("elderTraitsUI", tree.elderTraitsPanel.transform).AddComponent<ValuedTraitListUI>();
            tree.branchingListPanel = Wiring.NewObject("branchingListPanel", tree.transform).AddComponent<UIPanel>();
            tree.branchingListUI = Wiring.NewObject("branchingListUI", tree.branchingListPanel.transform).AddComponent<ValuedIconListUI>();
            tree.elderTraitsPanel.disableOnHidden = tree.branchingListPanel.disableOnHidden = true;
            var turnLine = Wiring.NewObject("turnLine", tree.transform); // a turn's line with its day, cloned for the others
            turnLine.AddComponent<TextUI>();
            tree.turnLines.Add(turnLine.GetComponent<RectTransform>());
            // its parts, templates in the menu that its pooled lists copy beside them, and an image at its top for each of
            // the data's scales
            tree.instancePrefab = Wiring.NewObject("instancePrefab", tree.transform).AddComponent<EventTreeInstanceUI>();
            tree.seasonPrefab = Wiring.NewObject("seasonPrefab", tree.transform).AddComponent<EventTreeSeasonPanelUI>();
            tree.timelineBotPrefab = Wiring.NewObject("timelineBotPrefab", tree.transform).AddComponent<EventTreeTimelineBotUI>();
            tree.timelineTopPrefab = Wiring.NewObject("timelineTopPrefab", tree.transform).AddComponent<EventTreeTimelineTopUI>();
            tree.timelineOutPrefab = Wiring.NewObject("timelineOutPrefab", tree.transform).AddComponent<EventTreeTimelineOutUI>();
            tree.flowBarPrefab = Wiring.NewObject("flowBarPrefab", tree.transform).AddComponent<UnityEngine.UI.Image>();
            tree.dottedLineUiPrefab = Wiring.NewObject("dottedLineUiPrefab", tree.transform).AddComponent<UIDottedLine>();
            tree.scrollTop = Wiring.NewObject("scrollTop", tree.transform).transform;
            foreach (Transform scale in Children(tree.scrollTop, "scale", Resources.LoadAll<ScaleDefinition>(Defs + "ScaleDefinition").Length))
                scale.gameObject.AddComponent<ClassImageUI>();
            // the pause menu (the pause key opens it in play) with its close, its exit to the title, the options and its quit
            game.pauseMenu = Wiring.NewObject("pauseMenu", game.guiMain.transform).AddComponent<PauseMenu>();
            Wiring.NewObject("closeButton", game.pauseMenu.transform).AddComponent<CloseMessageMenuButton>();
            Wiring.NewObject("titleScreenButton", game.pauseMenu.transform).AddComponent<TitleScreenMenuButton>();
            Wiring.NewObject("optionsButton", game.pauseMenu.transform).AddComponent<OptionsMenuButton>().mainMenu = true;
            Wiring.NewObject("quitButton", game.pauseMenu.transform).AddComponent<QuitMenuButton>();
            // the prophecy's buttons, the pause menu's and the common buttons' (shown once the prophecy can be seen): each opens the tree
            var common = (CommonButtonsMenu)(game.commonButtonsMenu = Wiring.NewObject("commonButtonsMenu", game.transform).AddComponent<CommonButtonsMenu>());
            common.prophecyButtonGO = Wiring.NewObject("prophecyButton", common.transform);
            game.pauseMenu.ProphecyButton = Wiring.NewObject("ProphecyButton", game.pauseMenu.transform).AddComponent<OpenMenuButton>();
            game.pauseMenu.ProphecyButton.panel = common.prophecyButtonGO.AddComponent<OpenMenuButton>().panel = tree.gameObject.AddComponent<MessagePanel>();
            game.pauseMenu.ProphecyButton.isEnabledDuringPause = true;
            // its bug report (the DG panel, also on F8) and feedback (the Stomt widget, with the API it sends through)
            Wiring.NewObject("SendBugButton", game.pauseMenu.transform).AddComponent<SendBugButton>().isEnabledDuringPause = true;
            var stomt = Wiring.NewObject("stomt", game.guiMain.transform);
            stomt.AddComponent<Stomt.StomtAPI>();
            stomt.AddComponent<Stomt.StomtPopup>();
            Wiring.NewObject("SendSTOMTButton", game.pauseMenu.transform).AddComponent<SendSTOMTButton>().isEnabledDuringPause = true;
            game.gameObject.AddComponent<ClickAnywhereActions>().pauseMenu = game.pauseMenu;
            // the recaps' buttons beside the common buttons: the unlocks' recap (its opener finds it) and the pips' (the creatures recap's panel)
            game.recapButtonsMenu = Wiring.NewObject("recapButtonsMenu", game.transform).AddComponent<RecapButtonsMenu>();
            Wiring.NewObject("unlocksRecapButton", game.recapButtonsMenu.transform).AddComponent<OpenUnlockRecapButton>();
            var pipsRecap = Get<CreaturesRecapMenu>(made);
            Wiring.NewObject("creaturesRecapButton", game.recapButtonsMenu.transform).AddComponent<OpenMenuButton>().panel = pipsRecap.gameObject.AddComponent<MessagePanel>();
            // the unlocks' recap's templates, in the scene as the menu clones each beside itself: the title row with its header
            // cell, the row with its cell (a row's clones keep their own cells); then its close button
            var unlocksRecap = Get<UnlocksRecapMenu>(made);
            unlocksRecap.titleRowPrefab = Wiring.NewObject("titleRow", unlocksRecap.transform).AddComponent<TableRowUI>();
            unlocksRecap.headerCellPrefab = Wiring.NewObject("headerCell", unlocksRecap.titleRowPrefab.transform).AddComponent<ValuedIconUI>();
            unlocksRecap.rowPrefab = Wiring.NewObject("row", unlocksRecap.transform).AddComponent<TableRowUI>();
            unlocksRecap.rowCellPrefab = Wiring.NewObject("cell", unlocksRecap.rowPrefab.transform, false).AddComponent<ValuedIconUI>();
            Wiring.NewObject("closeButton", unlocksRecap.transform).AddComponent<CloseMessageMenuButton>();
            // the pips' recap: a pip's details, in the scene in the list that its clones join
            pipsRecap.creatureInfoUIPrefab = Wiring.NewObject("creatureRecapInfoUI", Wiring.NewObject("list", pipsRecap.transform).transform).AddComponent<CreatureRecapInfoUI>();
            // the next-day button, and the panel the code shows when it suggests waiting, with the button that confirms
            Wiring.NewObject("nextDayButton", game.guiMain.transform).AddComponent<NextDayButton>();
            // the media buttons: a screenshot, and the last GIF's preview (the handler's), its viewer and close button in a
            // panel that the handler activates as each GIF loads, so that hidden it stays in place rather than on the hidden canvas
            Wiring.NewObject("takeScreenshotButton", game.guiMain.transform).AddComponent<TakeScreenshotButton>();
            var media = game.mediaHandler = Wiring.NewObject("mediaHandler", game.guiMain.transform).AddComponent<MediaHandler>();
            var preview = media.gifViewerPanel = Wiring.NewObject("gifViewerPanel", media.transform).AddComponent<MessagePanel>();
            preview.doNotReparentOnHidden = true;
            media.gifViewer = Wiring.NewObject("gifViewer", preview.transform).AddComponent<UniGifImage>();
            Wiring.NewObject("closeButton", preview.transform).AddComponent<CloseMessageMenuButton>();
            game.confirmNextTurnPanel = Wiring.NewObject("confirmNextTurnPanel", game.guiMain.transform).AddComponent<ConfirmNextTurnPanel>();
            Wiring.NewObject("confirmButton", game.confirmNextTurnPanel.transform).AddComponent<ConfirmNextTurnButton>();
            // the end of a game's score and unlocks: a panel in the scene from the start (its rows are found among its active
            // children when it first opens), each column a header and a row per score type and one for the difficulty
            var unlockMenu = game.endGameUnlockMenu = Wiring.NewObject("endGameUnlockMenu", game.guiMain.transform).AddComponent<EndGameUnlockMenu>();
            unlockMenu.gameObject.AddComponent<MessagePanel>();
            Transform Rows(string column)
            {
                var tr = Wiring.NewObject(column, unlockMenu.transform).transform;
                foreach (Transform row in Children(tr, "row", (int)ScoreType.COUNT + 2)) row.gameObject.AddComponent<ValuedIconUI>();
                return tr;
            }
            unlockMenu.namesTr = Rows("namesTr");
            unlockMenu.valuesTr = Rows("valuesTr");
            unlockMenu.multTr = Rows("multTr");
            unlockMenu.scoreTr = Rows("scoreTr");
            // the canvas where hidden panels wait (some stay active there): disabled, it draws nothing
            var repositioner = game.interfaceRepositioner = Wiring.NewObject("interfaceRepositioner", game.transform).AddComponent<InterfaceRepositioner>();
            repositioner.hiddenCanvasTr = Wiring.NewObject("hiddenCanvasTr", repositioner.transform).transform;
            repositioner.hiddenCanvasTr.gameObject.AddComponent<Canvas>().enabled = false;
            // the highscores screen, shown after the score panel: its rows, and a tab for each elder
            var scores = game.highScoreHandler = Wiring.NewObject("highScoreHandler", game.transform).AddComponent<HighscoreHandler>();
            var scoresScreen = scores.screen = Wiring.NewObject("screen", scores.transform).AddComponent<HighscoresScreen>();
            foreach (Transform row in Children(scoresScreen, "highscoreInstance", 10)) row.gameObject.AddComponent<HighscoreInstance>();
            scoresScreen.eldersTabsGroup = Wiring.NewObject("eldersTabsGroup", scoresScreen.transform).AddComponent<TabButtonsGroup>();
            foreach (Transform tab in Children(scoresScreen.eldersTabsGroup, "elderButton", Resources.LoadAll<ElderDefinition>(Defs + "ElderDefinition").Length))
                tab.gameObject.AddComponent<TabButton>().gameObject.AddComponent<HighscoreElderButton>();
            // the exploration: its panel (the bar's button opens it), a pack's card cloned from a prefab, a button (its
            // Button's listener selects the pack) with its costs, and what the chosen pack may find; the result panel with its pips and resources, each
            // panel with its close button
            var exploration = game.ExplorationPanelUI = Wiring.NewObject("ExplorationPanelUI", game.guiMain.transform).AddComponent<Age.Exploration.ExplorationPanelUI>();
            exploration.explorationBarUI = Get<Age.Exploration.ExplorationBarUI>(made);
            exploration.packUIprefab = Prefab<Age.Exploration.ExplorationPackUI>("packUIprefab", pack =>
            {
                pack.gameObject.AddComponent<ActionButton>();
                pack.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(pack, nameof(Age.Exploration.ExplorationPackUI.SelectThisPack));
                foreach (Transform cost in Children(pack, "costUI", 2)) cost.gameObject.AddComponent<Age.Exploration.ExplorationCostUI>();
            }).GetComponent<Age.Exploration.ExplorationPackUI>();
            exploration.resultPoolUI = Wiring.NewObject("resultPoolUI", exploration.transform).AddComponent<Age.Exploration.PackResultPoolUI>();
            foreach (Transform result in Children(exploration.resultPoolUI, "resultUI", 2)) result.gameObject.AddComponent<Age.Exploration.PackResultUI>();
            Wiring.NewObject("closeButton", exploration.transform).AddComponent<CloseMessageMenuButton>();
            var results = game.ExplorationResultPanelUI = Wiring.NewObject("ExplorationResultPanelUI", game.guiMain.transform).AddComponent<Age.Exploration.ExplorationResultPanelUI>();
            foreach (Transform pip in Children(results, "resultPipUI", 2)) pip.gameObject.AddComponent<Age.Exploration.ResultPipUI>();
            foreach (Transform resource in Children(results, "resourceUI", 2)) resource.gameObject.AddComponent<ValuedIconUI>();
            Wiring.NewObject("closeButton", results.transform).AddComponent<CloseMessageMenuButton>();
            var options = Wiring.NewObject("optionsMessage", game.guiMain.transform).AddComponent<OptionsMessage>().gameObject.AddComponent<OptionsGenerator>();
            options.controlsPivotsController = Children(options, "controlsPivotsController", 4);
            options.controlsPivotsKeyboard = Children(options, "controlsPivotsKeyboard", 4);
        }
    }
}
