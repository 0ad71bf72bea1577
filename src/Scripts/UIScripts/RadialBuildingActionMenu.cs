/*
 * Radial action menu for a selected map terrain (with or without a building) or a creature,
 * reached through a static instance. Initialise builds the buttons once by cloning a prefab for
 * each action. SetTarget toggles the target, then places and shows the menu, filters the buttons
 * by their show checks and starts a coroutine that spreads the shown radial buttons along arcs.
 * Hide clears the target's info, the controller focus and the dynamic details. LateUpdate closes
 * the menu on back input or, with mouse input and dynamic details off, when the pointer leaves it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialBuildingActionMenu : InteractableUIElement
{
    /// <summary>
    /// Holds whichever menu ran Awake last.
    /// </summary>
    public static RadialBuildingActionMenu I
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Hover-out closing is on only when the dynamic details UI is disabled.
    /// </summary>
    public static bool AUTO_CLOSE_WHEN_HOVERING_OUT
    {
        get
        {
            return !GConfig.I.enableDynamicDetailsUI;
        }
    }

    public float Radius
    {
        get
        {
            return this.endRadius;
        }
    }

    public void SetRadius(float v)
    {
        this.endRadius = v;
    }

    public MapTerrain TargetTerrain
    {
        get
        {
            return this.targetGe as MapTerrain;
        }
    }

    public Creature TargetCreature
    {
        get
        {
            return this.targetGe as Creature;
        }
    }

    /// <summary>
    /// A building is only reached through a terrain target; a creature target or no target gives
    /// null.
    /// </summary>
    public Building TargetBuilding
    {
        get
        {
            if (this.targetGe == null)
            {
                return null;
            }
            MapTerrain mapTerrain = this.targetGe as MapTerrain;
            if (mapTerrain == null)
            {
                return null;
            }
            return mapTerrain.Building;
        }
    }

    public bool IsOpen
    {
        get
        {
            return this.IsShown();
        }
    }

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    /// <summary>
    /// Close runs first so the menu starts with no target. The order of the AddAction calls sets
    /// the order of the buttons list, which in turn sets the buttons' radial positions.
    /// </summary>
    public void Initialise()
    {
        this.Close();
        Game.I.onStartPhaseEndTurn += this.StartPhaseEndTurn;
        this.AddAction(new Info_SideActionButton
        {
            DefType = GameDefinitionType.BuildingDefinition
        }, "agepedia", null, null, null, null, null, null, null, WorkAction.NONE, 0, null, null, true, false);
        // The terrain info and dynamic traits buttons exist only when dynamic details are off. The
        // traits button is hidden in the tutorial scene and when there is no building with dynamic
        // traits.
        if (!GConfig.I.enableDynamicDetailsUI)
        {
            this.AddAction(new Info_SideActionButton
            {
                DefType = GameDefinitionType.TerrainDefinition
            }, "terrain", SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition), null, null, null, null, null, null, WorkAction.NONE, 0, null, null, false, true);
            this.AddAction(new DynTraits_SideActionButton(), "improvement", null, null, null, (MapTerrain t, Building b) => !Config.IN_TUTORIAL_SCENE && b != null && b.HasDynTraits(), null, null, null, WorkAction.NONE, 0, null, null, false, true);
        }
        // Adds one button for each action pair known to the buildings handler; its tooltip key is
        // the lowercased action name.
        foreach (KeyValuePair<BuildingsHandler.ActionPair, ActionLogic> pair in Game.I.buildingsHandler.ActionLogicsDict)
        {
            this.AddParametricAction(pair.Key);
        }
        // Change production is hidden while a building will perform a special action. Otherwise it
        // needs a built building with multiple exchanges that is not a dwelling, and the
        // Action_ChangeProduction mechanic unlocked.
        this.AddAction(new ChangeProduction_BuildingActionButton(0), "transformation", null, null, null, delegate (MapTerrain t, Building b)
        {
            return !(b != null) || !b.WillPerformSpecialAction ? b != null && b.IsBuilt && b.HasMultipleExchanges() && !b.definition.IsDwelling() && MonoSingleton<MechanicsHandler>.I.HasUnlocked("Action_ChangeProduction", false) : false;
        }, null, null, null, WorkAction.NONE, 0, null, null, false, false);
        if (!GConfig.I.foodSeparatedFromBuildings)
        {
            this.AddAction(new Food_SideActionButton(), "food", null, null, null, null, null, null, null, WorkAction.NONE, 0, null, null, false, false);
            this.AddAction(new FoodRemove_SideActionButton(), "foodremove", null, null, null, null, null, null, null, WorkAction.NONE, 0, null, null, false, false);
        }
        // The template is hidden once all clones exist.
        this.btnPrefab.SetActiveFast(false);
    }

    private void AddParametricAction(BuildingsHandler.ActionPair k)
    {
        WorkAction action = k.action;
        int param = k.param;
        ParametricAction_BuildingActionButton actionLogic = new ParametricAction_BuildingActionButton(action, param);
        this.AddAction(actionLogic, action.ToString().ToLower(), null, null, null, null, null, null, null, action, param, null, null, false, false);
    }

    /// <summary>
    /// Reuses specificBtn when one is given; otherwise it clones the prefab as a radial button
    /// named after the tooltip key. The icon comes from ged when one is given, else from mainIcon,
    /// which defaults to the general icon for the tooltip key. The specific icon image is enabled
    /// only when a sprite is set.
    /// </summary>
    private void AddAction(SideActionLogic actionLogic, string tooltipKey, Sprite mainIcon = null, Action<MapTerrain, Building> actionFunc = null, Func<MapTerrain, Building, bool> activatedCheck = null, Func<MapTerrain, Building, bool> showCheck = null, Func<MapTerrain, Building, bool> lockedCheck = null, Sprite mainOffIcon = null, Sprite specificIcon = null, WorkAction action = WorkAction.NONE, int param = 0, GameElementDefinition ged = null, SideActionButton specificBtn = null, bool showInfoOnHover = false, bool showDynInfoOnHover = false)
    {
        if (mainIcon == null)
        {
            mainIcon = Game.I.spritesHandler.GetGeneralIcon(tooltipKey);
        }
        SideActionButton sideActionButton = specificBtn;
        if (sideActionButton == null)
        {
            GameObject gameObject = this.btnPrefab.Clone();
            gameObject.name = "SideAction_" + tooltipKey;
            sideActionButton = gameObject.GetOrAddComponent<SideActionButton>();
            sideActionButton.radial = true;
        }
        sideActionButton.action = action;
        sideActionButton.param = param;
        sideActionButton.actionLogic = actionLogic;
        sideActionButton.actionFunc = actionFunc;
        sideActionButton.showCheckFunc = showCheck;
        sideActionButton.lockedCheckFunc = lockedCheck;
        sideActionButton.activatedCheckFunc = activatedCheck;
        sideActionButton.tpKey = tooltipKey;
        sideActionButton.autoTooltipKey = tooltipKey;
        sideActionButton.ShowBuildingInfoOnHover = showInfoOnHover;
        sideActionButton.ShowDynamicInfoOnHover = showDynInfoOnHover;
        if (ged != null)
        {
            sideActionButton.mainIconUI.Assign(ged, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
            sideActionButton.activatedSprite = ged.SpecificIcon;
        }
        else
        {
            sideActionButton.mainIconUI.Assign(mainIcon);
            sideActionButton.activatedSprite = mainIcon;
        }
        sideActionButton.deactivatedSprite = mainOffIcon;
        sideActionButton.specificIconUI.sprite = specificIcon;
        sideActionButton.specificIconUI.enabled = specificIcon.NotNull();
        this.buttons.Add(sideActionButton);
    }

    public void StartPhaseEndTurn()
    {
        this.Close();
    }

    /// <summary>
    /// Whether the target was a creature is recorded before SetTarget(null) clears it; afterwards
    /// controller focus returns to the grid's creature focus group.
    /// </summary>
    public void Close()
    {
        bool wasTargetingCreature = false;
        if (this.TargetCreature != null)
        {
            wasTargetingCreature = true;
        }
        this.SetTarget(null);
        if (wasTargetingCreature)
        {
            StaticInput.ForceInGameStartFocusOn<Creature>(Game.I.grid.CreatureFocusGroup, null);
        }
    }

    /// <summary>
    /// Passing the current target again turns into null, so selecting the same element twice closes
    /// the menu.
    /// </summary>
    public void SetTarget(GameElement ge)
    {
        if (this.targetGe == ge)
        {
            ge = null;
        }
        GameElement prevGe = this.targetGe;
        this.targetGe = ge;
        // The FollowTransformUI and focus group components are fetched lazily on first use.
        if (this.followTransformUI.isNull)
        {
            this.followTransformUI.Set(base.GetComponent<FollowTransformUI>());
        }
        if (ge.NotNull())
        {
            // Building placement and other map info are hidden before the menu shows for the new
            // target.
            Game.I.BuildingPlacementHandler.HideAndDeselect(false);
            Game.I.mapController.HideAllInfoAndTraits();
            MapTerrain mapTerrain;
            if ((mapTerrain = (ge as MapTerrain)) != null)
            {
                mapTerrain.SetGoodness(TerrainSelectionState.White);
                this.SetPos(mapTerrain.BuildingOrSelfPosition, false);
                this.Show();
                this.followTransformUI.reference.SetFollowing(mapTerrain.BuildingOrSelfTransform, default(Vector3), false);
                this.nShown = this.ShowOptions();
                // A terrain with no building, or one whose building is fake-for-action, shows
                // terrain info. A real building updates its activation feedback instead.
                if (!mapTerrain.HasBuilding() || mapTerrain.Building.definition.isFakeForAction)
                {
                    mapTerrain.ShowInfoAndTraits();
                    if (GConfig.I.enableDynamicDetailsUI)
                    {
                        Game.I.dynInfo.AssignFrom(mapTerrain);
                    }
                }
                else
                {
                    mapTerrain.Building.UpdateActivationFeedback();
                    if (GConfig.I.enableDynamicDetailsUI)
                    {
                        Game.I.dynInfo.AssignFrom(mapTerrain.Building);
                    }
                }
            }
            else
            {
                Creature creature;
                if ((creature = (ge as Creature)) != null)
                {
                    this.SetPos(creature.SmoothPos, false);
                    this.Show();
                    this.followTransformUI.reference.SetFollowing(creature.tr, default(Vector3), false);
                    this.nShown = this.ShowOptions();
                    if (GConfig.I.enableDynamicDetailsUI)
                    {
                        Game.I.dynInfo.AssignFrom(creature);
                    }
                }
            }
            // Controller focus moves into the menu only when at least one button is shown. Current
            // is cleared first so focus starts fresh.
            if (this.nShown > 0 && StaticInput.CurrentInputSystem == InputSystem.Controller)
            {
                if (this.focusGroup.isNull)
                {
                    this.focusGroup.Set(base.GetComponent<SelectableFocusGroup>());
                }
                this.focusGroup.reference.Current = null;
                StaticInput.ForceInGameStartFocusOn<Selectable>(this.focusGroup.reference, null);
            }
        }
        else
        {
            // The previous target is restored briefly so Hide can clear that element's info, and
            // then it is set to null.
            this.targetGe = prevGe;
            this.Hide();
            this.targetGe = null;
        }
    }

    public override void Hide()
    {
        if (this.targetGe.NotNull())
        {
            MapTerrain mapTerrain;
            if ((mapTerrain = (this.targetGe as MapTerrain)) != null)
            {
                mapTerrain.HideInfoAndTraits();
            }
            else
            {
                Creature creature;
                if ((creature = (this.targetGe as Creature)) != null)
                {
                    creature.infoUI.Hide();
                }
            }
        }
        if (this.focusGroup.isNull)
        {
            this.focusGroup.Set(base.GetComponent<SelectableFocusGroup>());
        }
        // Only when this menu's group holds the last focus: the placement handler's skip counter
        // is set to 3 and in-game focus on the group is stopped.
        if (StaticInput.lastFocusGroup == this.focusGroup.reference)
        {
            BuildingPlacementHandler.SkipFrameDuringInteractions = 3;
            StaticInput.ForceInGameStopFocusOn(this.focusGroup.reference);
        }
        if (Game.Ready && GConfig.I.enableDynamicDetailsUI && Game.I.dynInfo != null)
        {
            Game.I.dynInfo.Deassign();
        }
        base.Hide();
    }

    /// <summary>
    /// Does nothing while the game is not ready, the menu is hidden or the opening animation runs.
    /// </summary>
    public void LateUpdate()
    {
        if (!Game.Ready)
        {
            return;
        }
        if (this.IsHidden())
        {
            return;
        }
        if (this.isOpening)
        {
            return;
        }
        if (RadialBuildingActionMenu.AUTO_CLOSE_WHEN_HOVERING_OUT && !UIUtils.MouseIsOver(this.uiRectTr, true) && StaticInput.CurrentInputSystem == InputSystem.Mouse)
        {
            this.Close();
        }
        // Back closes the menu. The openResearch and nextTab inputs both move focus to the dynamic
        // details panel, and these checks still run in the same frame after a close.
        if (StaticInput.InputDown(global::GameInput.back, false))
        {
            this.Close();
        }
        if (StaticInput.InputDown(global::GameInput.openResearch, false))
        {
            Game.I.dynInfo.FocusHere(true);
        }
        if (StaticInput.InputDown(global::GameInput.nextTab, false))
        {
            Game.I.dynInfo.FocusHere(true);
        }
    }

    /// <summary>
    /// Each button gets the target and is hidden, and only those whose ShowCheck passes Appear
    /// again. Any running appear coroutine is stopped before a new one starts. Returns the number
    /// of buttons shown.
    /// </summary>
    private int ShowOptions()
    {
        List<SideActionButton> shownButtons = new List<SideActionButton>();
        int i = 0;
        int buttonCount = this.buttons.Count;
        while (i < buttonCount)
        {
            SideActionButton sideActionButton = this.buttons[i];
            sideActionButton.SetTarget(this.targetGe);
            sideActionButton.Hide();
            if (sideActionButton.ShowCheck())
            {
                shownButtons.Add(sideActionButton);
            }
            i++;
        }
        int shownCount = shownButtons.Count;
        int j = 0;
        while (j < shownCount)
        {
            shownButtons[j].Appear();
            j++;
        }
        this.gameObject.SetActiveFast(true);
        if (this.appearCO != null)
        {
            base.StopCoroutine(this.appearCO);
        }
        this.appearCO = base.StartCoroutine(this.AppearButtonsCO(shownButtons));
        return shownCount;
    }

    /// <summary>
    /// Buttons fill rows of nPerRow, and the last row holds the remainder. With 5 options and 3 per
    /// row: i=4 is in row 1 with nInRow=2, index 0 minus 0.5 gives -0.5, so with deltaAngle 30 and
    /// start 45 the angle is 30°. i=1 in row 0 gives index 0 and an angle of 45°. The row's y
    /// offset is scaled by r along with the unit circle point.
    /// </summary>
    private void SetOptionPosition(SideActionButton item, int i, int nOptions, float _startAngle, float r, Vector3 circleOffset)
    {
        float deltaRad = this.deltaAngle / 180f * Mathf.PI;
        float startRad = _startAngle / 180f * Mathf.PI;
        int row = i / this.nPerRow;
        int nInRow = this.nPerRow;
        if (row == (nOptions - 1) / this.nPerRow)
        {
            nInRow = nOptions - row * this.nPerRow;
        }
        float indexInRow = (float)(i % nInRow);
        if (this.alignAroundAngle)
        {
            indexInRow -= (float)nInRow / 2f - 0.5f;
        }
        float angle = indexInRow * deltaRad + startRad;
        float x = Mathf.Cos(angle);
        float y = Mathf.Sin(angle);
        item.SetLocalPos(circleOffset + new Vector3(x, y + this.yOffsetPerRow * (float)row, 0f) * r, true);
    }

    /// <summary>
    /// Snaps to the target's position, then disables, shows and squashes the radial buttons. It
    /// grows the radius over appearPeriod, sets the final radius from curve(1), clears isOpening,
    /// enables the buttons and enters the one under the mouse, or every button with a controller.
    /// </summary>
    private IEnumerator AppearButtonsCO(List<SideActionButton> items)
    {
        MapTerrain mapTerrain;
        if ((mapTerrain = (this.targetGe as MapTerrain)) != null)
        {
            this.SetPos(mapTerrain.BuildingOrSelfPosition, false);
        }
        else
        {
            this.SetPos(this.targetGe.tr.position, false);
        }
        List<SideActionButton> radials = items.LWhere((SideActionButton x) => x.radial);
        int nRadials = radials.Count;
        for (int j = 0; j < nRadials; j++)
        {
            radials[j].Disable();
            radials[j].Show();
            radials[j].SquashIt(radials[j].mainIconUI.iconUI, radials[j].GetComponent<Image>());
        }
        this.isOpening = true;
        float t = 0f;
        while (t < 1f)
        {
            // For example, startRadius 50, endRadius 75 and curve(t)=0.5 give a radius of 62.5.
            float radius = this.startRadius + this.curve.Evaluate(t) * (this.endRadius - this.startRadius);
            for (int i = 0; i < nRadials; i++)
            {
                this.SetOptionPosition(radials[i], i, nRadials, this.endStartAngle, radius, this.circleOffset);
            }
            // With appearPeriod 0.2 at 60 fps, t reaches 1 after about 12 frames.
            t += Time.deltaTime / this.appearPeriod;
            yield return null;
        }
        float finalRadius = this.startRadius + this.curve.Evaluate(1f) * (this.endRadius - this.startRadius);
        for (int k = 0; k < nRadials; k++)
        {
            this.SetOptionPosition(radials[k], k, nRadials, this.endStartAngle, finalRadius, this.circleOffset);
        }
        this.isOpening = false;
        int m = 0;
        int count = radials.Count;
        while (m < count)
        {
            SideActionButton sideActionButton = radials[m];
            sideActionButton.Enable();
            if (UIUtils.MouseIsOver(sideActionButton.RectTr, true) || StaticInput.CurrentInputSystem == InputSystem.Controller)
            {
                sideActionButton.Enter();
            }
            m++;
        }
        yield break;
    }

    /// <summary>
    /// Sets the same uniform scale, equal to size, on every button.
    /// </summary>
    public void EnlargeButtons(int size)
    {
        int i = 0;
        int count = this.buttons.Count;
        while (i < count)
        {
            this.buttons[i].transform.localScale = Vector3.one * (float)size;
            i++;
        }
    }

    /// <summary>
    /// The radius the buttons reach once the animation ends; it is also read through Radius and set
    /// through SetRadius.
    /// </summary>
    public float endRadius = 75f;

    public float startRadius = 50f;

    public Vector3 circleOffset = Vector3.zero;

    public float startAngle = -30f;

    public float endStartAngle = 45f;

    public float deltaAngle = 30f;

    public bool alignAroundAngle = true;

    public float appearPeriod = 0.2f;

    public float dRadiusPerRow = 30f;

    public float yOffsetPerRow = 30f;

    public int nPerRow = 3;

    public static bool USE_RADIAL_MENU_FOR_CREATURES = true;

    private static RadialBuildingActionMenu _instance;

    public GameObject btnPrefab;

    public SideActionButton prevBtn;

    public SideActionButton nextBtn;

    private List<SideActionButton> buttons = new List<SideActionButton>();

    private GameElement targetGe;

    /// <summary>
    /// True while AppearButtonsCO animates; LateUpdate ignores input during that time.
    /// </summary>
    public bool isOpening;

    private Coroutine appearCO;

    private Ref<FollowTransformUI> followTransformUI;

    public int nShown;

    private Ref<SelectableFocusGroup> focusGroup;

    /// <summary>
    /// Maps animation progress 0..1 to the fraction between startRadius and endRadius.
    /// </summary>
    public AnimationCurve curve;
}
