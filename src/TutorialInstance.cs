/*
 * Drives one step of a tutorial sequence. Initialise hands it a controller and a message box. Show
 * runs the ShowCO coroutine, which first waits for other popups and the pause menu to close. It
 * then fills the message box with localized text and a speaker, grants bonus resources or
 * buildings, and resolves a target from tutorialTarget plus tutorialTargetAdditionalInfo. It
 * points an arrow and optionally the camera at that target, and builds a completion predicate from
 * tutorialTrigger that CheckForCompletionCO polls each frame; an optional back predicate taken
 * from the previous instance is polled by CheckForBackCO. Complete tears the step down through
 * Clear, then either advances the controller or hands off to an instruction.
 */
using Cat.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Being a MonoBehaviour lets it run coroutines. Its enabled flag gates Update, so arrow offsets
/// are kept in sync only between ShowCO and Hide or Initialise.
/// </summary>
public class TutorialInstance : MonoBehaviour
{
    /// <summary>
    /// Holds the arrow created in ShowCO. It is null before showing, when no target transform was
    /// resolved, and after RemoveArrow.
    /// </summary>
    public Arrow Arrow
    {
        get
        {
            return this.arrow;
        }
    }

    /// <summary>
    /// Call this before Show or Hide, since both use controller and message. Only an exactly empty
    /// key falls back to the GameObject's name; a null key stays null. Disabling the component
    /// stops Update until ShowCO enables it.
    /// </summary>
    public void Initialise(TutorialController controller, TutorialMessage message)
    {
        this.controller = controller;
        this.message = message;
        if (this.key == "")
        {
            this.key = base.name;
        }
        base.enabled = false;
    }

    /// <summary>
    /// Hides the speaker preview, stops Update and runs Clear. That undoes the arrow, the
    /// coroutines and the input changes without marking the step completed or advancing the
    /// controller.
    /// </summary>
    public void Hide()
    {
        this.message.previewContainerGO.SetActiveFast(false);
        base.enabled = false;
        this.Clear();
    }

    public void ForceShow()
    {
        this.controller.ForceShow(this, false);
    }

    /// <summary>
    /// Blanks the text at once, before ShowCO's delay and waiting loops begin, then starts the
    /// presentation coroutine on this component.
    /// </summary>
    public void Show()
    {
        this.message.SetText("", TextBoxType.InGameCharacter);
        base.StartCoroutine(this.ShowCO());
    }

    /// <summary>
    /// The order of steps matters here. The target transform resolved in the switch feeds the
    /// arrow, the camera, the input exemptions, the selection prompt and the completion predicate
    /// built near the end.
    /// </summary>
    private IEnumerator ShowCO()
    {
        // Marks the step live. Enabling the component lets Update drive the arrow, and clearing
        // completed lets Complete run again when the same instance is shown a second time.
        this.controller.EnableTutorial();
        base.enabled = true;
        this.completed = false;
        // Outside contextual in-game mode the tutorial input layer is opened here. unlockAllUI and
        // unlockCurrentUI further down close it again.
        if (!TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME)
        {
            InputEnabler.Instance.OpenLayer(InputEnabler.InputLayer.TUTORIAL);
        }
        // A positive delay hides the message box while waiting. The delay is in whole seconds, so
        // delay 2 waits two seconds.
        if (this.delay > 0)
        {
            this.message.SetActive(false);
            yield return new WaitForSeconds((float)this.delay);
        }
        // Polls once per frame, in order, until the unlock message, the instructions popup and an
        // open pause menu are gone. Each loop is checked only when reached, so a popup reappearing
        // during a later loop is not waited for again.
        while (Game.I.unlockMessage.IsShown())
        {
            yield return null;
        }
        while (Game.I.instructionsHandler._currentlyShowing)
        {
            yield return null;
        }
        while (Pause.On && Game.I.pauseMenu.IsShown())
        {
            yield return null;
        }
        // Clears the grid-focus stop here; Building_Activation and Building_Placed triggers set
        // StoppingGridFocus_Flag further down.
        StaticInput.StoppingGridFocus = false;
        this.message.SetActive(true);
        Debug.Log("Showing tutorial " + this.key);
        // A pausing step keeps the message box hidden. In contextual in-game mode such a step
        // records its section as completed and tells the controller to skip the tutorial.
        if (this.pause)
        {
            this.message.SetActive(false);
        }
        else
        {
            this.message.SetActive(true);
        }
        if (this.pause && TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME)
        {
            Game.I.tutorialController.SetSectionCompleted(this.tutorialSectionIndex);
            Game.I.tutorialController.SkipTutorial(true);
        }

        // unlockAllUI unlocks and shows every front menu, while unlockCurrentUI only shows them.
        // Both close the tutorial input layer so the player can use those menus.
        if (unlockAllUI)
        {
            Game.I.UnlockFrontMenus();
            Game.I.ShowFrontMenus(false);
            InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.TUTORIAL);
        }

        if (unlockCurrentUI)
        {
            Game.I.ShowFrontMenus(false);
            InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.TUTORIAL);
        }

        // Any speaker other than an elder, a pip or a scale counts as narrated and gets the elder
        // narrator box. That becomes the game narrator box when Config.IN_TUTORIAL_DEDICATED is
        // set. Elder, pip and scale speakers keep InGameCharacter.
        bool narrated = this.TalkingDefinitionType != GameDefinitionType.ElderDefinition && this.TalkingDefinitionType != GameDefinitionType.PipDefinition && this.TalkingDefinitionType != GameDefinitionType.ScaleDefinition;
        bool gameNarrated = narrated && Config.IN_TUTORIAL_DEDICATED;
        TextBoxType textBoxType = TextBoxType.InGameCharacter;
        if (narrated)
        {
            textBoxType = TextBoxType.ElderNarrator;
        }
        if (gameNarrated)
        {
            textBoxType = TextBoxType.GameNarrator;
        }
        // The text comes from key. With a controller as the current input, an entry under key plus
        // _controller replaces it when one exists. For example, key intro_build tries
        // intro_build_controller.
        string tutorialText = LocalizationEngine.GetText(this.key, Array.Empty<string>());
        string controllerText;
        if (StaticInput.CurrentInputSystem == InputSystem.Controller && LocalizationEngine.TryGetText(this.key + "_controller", out controllerText, false, Array.Empty<string>()))
        {
            tutorialText = controllerText;
        }
        // When the current elder is the random elder, its lines are scrambled by Gibberize before
        // display.
        if (this.TalkingDefinitionType == GameDefinitionType.ElderDefinition && Game.I.elderDefinitionHandler.IsCurrent(ElderID.Random))
        {
            tutorialText = this.Gibberize(tutorialText);
        }
        this.message.SetText(tutorialText, textBoxType);
        // Each speaker branch sets the portrait, name label, narrator backgrounds and voice.
        // Elders use the current elder definition and its voice pitch.
        if (this.TalkingDefinitionType == GameDefinitionType.ElderDefinition)
        {
            ElderDefinition currentElderDefinition = Game.I.elderDefinitionHandler.GetCurrentElderDefinition();
            this.message.previewContainerGO.SetActiveFast(true);
            this.message.preview.SetPreview(currentElderDefinition, false, false);
            this.message.preview.PlayAnimation(this.TalkingAnim);
            Game.I.audioController.PlayVoice(Game.I.creaturesHandler.ElderDefinition, this.AudioType, base.transform.position, currentElderDefinition.voicePitch, 0f, false, false, 1f, false);
            this.message.speakerNameUI.Text = Game.I.elderDefinitionHandler.GetCurrentElderDefinition().GetPrettyName(false);
            this.message.gameNarratorBG.SetActiveFast(false);
            this.message.elderNarratorBG.SetActiveFast(false);
        }
        else if (this.TalkingDefinitionType == GameDefinitionType.PipDefinition)
        {
            // The pip is looked up by TalkingSequentialIndex. If none is returned, the preview
            // container is still shown but its preview, name and voice are not updated or played.
            Pipo pipForCutscene = Game.I.pipsHandler.GetPipForCutscene(this.TalkingSequentialIndex);
            if (pipForCutscene != null)
            {
                this.message.preview.SetPreview(pipForCutscene.definition, false, false);
                this.message.preview.uiPip.CopyVisuals(pipForCutscene);
                this.message.preview.PlayAnimation(this.TalkingAnim);
                this.message.speakerNameUI.Text = pipForCutscene.OwnName(true);
            }
            this.message.previewContainerGO.SetActiveFast(true);
            this.message.gameNarratorBG.SetActiveFast(false);
            this.message.elderNarratorBG.SetActiveFast(false);
            if (pipForCutscene != null)
            {
                Game.I.audioController.PlayVoice(Game.I.creaturesHandler.PipDefinition, this.AudioType, base.transform.position, pipForCutscene.definition.voicePitch, 0f, false, false, 1f, false);
            }
        }
        else if (this.TalkingDefinitionType == GameDefinitionType.ScaleDefinition)
        {
            // Scales index AllBalances directly by TalkingSequentialIndex, so the index must be in
            // range. No portrait is shown, and the pip voice plays at a fixed pitch of -0.5.
            ScaleBalance scaleBalance = Game.I.scalesHandler.AllBalances[this.TalkingSequentialIndex];
            this.message.previewContainerGO.SetActiveFast(false);
            this.message.speakerNameUI.Text = scaleBalance.scale.GetPrettyName(false);
            this.message.gameNarratorBG.SetActiveFast(false);
            this.message.elderNarratorBG.SetActiveFast(false);
            Game.I.audioController.PlayVoice(Game.I.creaturesHandler.PipDefinition, this.AudioType, base.transform.position, -0.5f, 0f, false, false, 1f, false);
        }
        else
        {
            // Narrated text shows the background matching the box type chosen above and plays the
            // elder voice at pitch 0.
            this.message.previewContainerGO.SetActiveFast(false);
            this.message.elderNarratorBG.SetActiveFast(textBoxType == TextBoxType.ElderNarrator);
            this.message.gameNarratorBG.SetActiveFast(textBoxType == TextBoxType.GameNarrator);
            Game.I.audioController.PlayVoice(Game.I.creaturesHandler.ElderDefinition, this.AudioType, base.transform.position, 0f, 0f, false, false, 1f, false);
        }

        // The Building and Terrain cases fill these, and GetFunction captures them for building
        // and terrain triggers.
        Building targetBuilding = null;
        MapTerrain targetTerrain = null;

        UnlockSpecificUI();

        // A bonus resource with a type is set to its maximum, added to the resources, and then the
        // pool GUI refreshes its pop-ups.
        if (this.bonusResource.type != null)
        {
            this.bonusResource.SetToMaximum();
            Game.I.resourcesHandler.Add(this.bonusResource, false);
            Game.I.resourcesPoolGui.RefreshShownKnownPopUps(false);
        }
        // Bonus building coordinates are shifted by the controller's DeltaPlacements, the same
        // shift used by the Building and Terrain targets. For example, bonusBuildingX 3 with
        // DeltaPlacements.x 10 builds at x 13.
        if (this.bonusBuilding != null)
        {
            MapTerrain terrain = Game.I.mapController.GetTerrain(this.bonusBuildingX + Game.I.tutorialController.DeltaPlacements.x, this.bonusBuildingY + Game.I.tutorialController.DeltaPlacements.y);
            Game.I.buildingsHandler.InstantBuildBuilding(terrain, this.bonusBuilding, 0, true, false, true, false, false, false);
            Game.I.buildingsHandler.HandleBuildingStatusChange(false, false, false);
        }
        // In contextual in-game mode this overwrites the serialized tutorialTarget field itself,
        // so the change stays on this instance for later shows.
        if (TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME && skipTargetingIfInGame)
        {
            tutorialTarget = TutorialTarget.CustomOrNone;
        }
        
        
        // Offsets are reset on each show, then set per target. They shift the arrow's end point
        // and are passed to the message's positioning.
        this.x_offset = 0f;
        this.y_offset = 0f;
        switch (this.tutorialTarget)
        {
            // Creature targets pause walking so the arrow stays on them; Clear unpauses
            // targetCreature.
            case TutorialTarget.Elder:
                this.targetTransform = Game.I.elder.transform;
                this.targetCreature = Game.I.elder;
                this.targetCreature.PauseWalking();
                break;
            // With a resource name, the arrow points at that resource's pop-up with x offset 10.
            // Without one, it points at the pool GUI itself with an x offset of half its width, so
            // a pool 300 wide gives 150.
            case TutorialTarget.Pool:
                if (this.tutorialTargetAdditionalInfo != "")
                {
                    ResourceType resourceTypeByName = Game.I.resourcesHandler.GetResourceTypeByName(this.tutorialTargetAdditionalInfo);
                    this.targetTransform = Game.I.resourcesPoolGui.GetPopUpTransformForType(resourceTypeByName);
                    this.x_offset = 10f;
                }
                else
                {
                    this.targetTransform = Game.I.resourcesPoolGui.transform;
                    this.x_offset = 0.5f * Game.I.resourcesPoolGui.GetComponent<RectTransform>().rect.width;
                }
                break;
            case TutorialTarget.Sun:
                this.targetTransform = Game.I.dayTimeAnimation.nextDayButton.transform;
                this.x_offset = 10f;
                break;
            // The info free picks the first pip whose Free is true. Any other non-empty info
            // leaves targetTransform and targetCreature as they were. Empty info takes the first
            // pip.
            case TutorialTarget.Pip:
                if (this.tutorialTargetAdditionalInfo != "")
                {
                    if (this.tutorialTargetAdditionalInfo == "free")
                    {
                        this.targetCreature = Game.I.pipsHandler.GetAllPips().FirstOrDefault((Pipo x) => x.Free);
                        this.targetTransform = this.targetCreature.transform;
                        this.targetCreature.PauseWalking();
                    }
                }
                else
                {
                    this.targetCreature = Game.I.pipsHandler.GetFirstPip();
                    this.targetTransform = this.targetCreature.transform;
                    this.targetCreature.PauseWalking();
                }
                this.x_offset = 10f;
                break;
            // The info is split on underscores. name_x_y targets the building on terrain (x, y)
            // plus DeltaPlacements, and the name part is not checked. name_inactive picks the
            // first reachable activable building of that definition name that is not activated. A
            // bare name picks the first reachable one. For example, House_2_4 with delta (10, 0)
            // reads terrain (12, 4).
            case TutorialTarget.Building:
                {
                    var splits = this.tutorialTargetAdditionalInfo.Split('_');
                    int x = 0;
                    int y = 0;
                    bool mustBeInactive = false;
                    bool hasCoordinates = false;
                    if (splits.Length >= 3)
                    {
                        hasCoordinates = true;
                        x = int.Parse(splits[1]) + Game.I.tutorialController.DeltaPlacements.x;
                        y = int.Parse(splits[2]) + Game.I.tutorialController.DeltaPlacements.y;
                    }
                    else if (splits.Length >= 2)
                    {
                        mustBeInactive = splits[1] == "inactive";
                    }

                    if (hasCoordinates)
                    {
                        targetBuilding = Game.I.mapController.GetTerrain(x, y).Building;
                    }
                    else
                    {
                        targetBuilding = Game.I.buildingsHandler.ActivableBuildings().Find(splitArray => splitArray.definition.name == splits[0] && splitArray.IsReachable && (!mustBeInactive || !splitArray.Activated));
                    }
                    // A missing building is only logged, and targetTransform keeps its earlier
                    // value.
                    if (targetBuilding != null)
                    {
                        this.targetTransform = targetBuilding.transform;
                    }
                    else
                    {
                        Debug.LogError("Tutorial requesting null building " + this.tutorialTargetAdditionalInfo);
                    }
                    this.x_offset = 10f;
                    break;
                }
                

            case TutorialTarget.Scale:
            {
                // Scales are found by name. The arrow targets the scale's GUI transform with a
                // vertical offset of 10.
                ScaleDefinition scaleByName = Game.I.scalesHandler.GetScaleByName(this.tutorialTargetAdditionalInfo);
                this.targetTransform = Game.I.scalesHandlerGUI.GetScaleTransform(scaleByName, true);
                this.y_offset = 10f;
                break;
            }

            case TutorialTarget.Prediction:
            {
                // The info is parsed as an index into the prediction list. An index at or past the
                // count is logged and leaves targetTransform unchanged. arrowTargetOffset.y is
                // overwritten with -26 on the serialized field, so the change persists.
                int predictionIndex = int.Parse(this.tutorialTargetAdditionalInfo);
                if (predictionIndex >= Game.I.uiPredictionList.UIPredictions.Count)
                {
                    Debug.LogError("Trying to get target prediction index " + predictionIndex + " but we have a tot of " + Game.I.uiPredictionList.UIPredictions.Count);
                }
                else
                {
                    IUIPrediction uiprediction = Game.I.uiPredictionList.UIPredictions[int.Parse(this.tutorialTargetAdditionalInfo)];
                    this.targetTransform = uiprediction.transform;
                }
                this.y_offset = 0f;
                this.arrowTargetOffset.y = -26f;
                break;
            }
            

            case TutorialTarget.ProphecyEvent:
            {
                // Uses the same index scheme for the events tree sequence, but without a range
                // check, so the index must be valid.
                int eventIndex = int.Parse(this.tutorialTargetAdditionalInfo);
                EventTreeInstanceUI eventTreeInstanceUI = Game.I.EventsTreeMenu.instanceSequence[eventIndex];
                this.targetTransform = eventTreeInstanceUI.transform;
                this.y_offset = 0f;
                this.arrowTargetOffset.y = -26f;
                break;
            }

            // A building definition name targets its research tree entry. Otherwise the first
            // entry that is reachable and active is used, and targetTransform is left unchanged if
            // there is none.
            case TutorialTarget.Research:
                if (!this.tutorialTargetAdditionalInfo.IsNullOrEmpty())
                {
                    BuildingDefinition definitionByName =
                        Game.I.buildingsHandler.GetDefinitionByName(this.tutorialTargetAdditionalInfo);
                    ResearchTreeInstance_Tree researchTreeInstanceForBuildingDefinition =
                        Game.I.researchTree.GetRTIForBuildingDef(definitionByName);
                    this.targetTransform = researchTreeInstanceForBuildingDefinition.transform;
                }
                else
                {
                   ResearchTreeInstance_Tree researchTreeInstance_Tree = Game.I.researchTree.RTInstances.FirstOrDefault(x => x.IsReachable() && x.isActiveAndEnabled);
                   if (researchTreeInstance_Tree != null)
                   {
                       targetTransform = researchTreeInstance_Tree.transform;
                   }
                }
                this.y_offset = 0f;
                this.x_offset = 10f;
                break;
            
            
            case TutorialTarget.NamedObject:
            {
                // GameObject.Find matches active objects by name or hierarchy path, so an inactive
                // object is reported as missing.
                GameObject gameObject = GameObject.Find(this.tutorialTargetAdditionalInfo);
                if (gameObject == null)
                {
                    Debug.LogError("Tutorial requesting null game object "+this.tutorialTargetAdditionalInfo);
                }
                else
                {
                    this.targetTransform = gameObject.transform;
                    if (this.targetTransform == null)
                    {
                        Debug.LogError("Tutorial requesting null transform for object "+this.tutorialTargetAdditionalInfo);
                    }
                }
                this.x_offset = 10f;
                break;
            }
            // TargetObject relies on targetTransform being set beforehand, from the inspector or
            // by other code, and only logs when it is missing.
            case TutorialTarget.TargetObject:
                if (this.targetTransform == null)
                {
                    Debug.LogError("Tutorial requesting null target transform");
                }
                this.x_offset = 10f;
                break;
            case TutorialTarget.Terrain:
            {
                // The info holds two space-separated integers that are shifted by DeltaPlacements.
                // With fewer than two parts, terrain (0, 0) is used without the shift.
                string[] splits = this.tutorialTargetAdditionalInfo.Split(' ', StringSplitOptions.None);
                int x = 0;
                int y = 0;
                if (splits.Length >= 2)
                {
                    x = int.Parse(splits[0]) + Game.I.tutorialController.DeltaPlacements.x;
                    y = int.Parse(splits[1]) + Game.I.tutorialController.DeltaPlacements.y;
                }
                targetTerrain = Game.I.mapController.GetTerrain(x, y);
                this.targetTransform = targetTerrain.gameObject.transform;
                break;
            }
            // Building info panel parts are targeted with no offset of their own.
            case TutorialTarget.UI_BuildingCost:
                this.targetTransform = Game.I.buildingInfo.BuildingCostsUI.transform;
                break;
            case TutorialTarget.UI_BuildingProduction:
                this.targetTransform = Game.I.buildingInfo.BuildingProductionUI.transform;
                break;
            case TutorialTarget.UI_TraitsAreaUI:
                this.targetTransform = Game.I.buildingInfo.TraitsAreaUI.transform;
                break;
        }
        // msgPositionOffset is added on top of the per-target offsets. A Pip target's x of 10 plus
        // msgPositionOffset.x of 5 gives 15, and the arrow end's x then becomes -15 plus
        // arrowTargetOffset.x.
        this.x_offset += this.msgPositionOffset.x;
        this.y_offset += this.msgPositionOffset.y;
        // Without a target, no arrow is created and the camera's pan setting is left as it was.
        if(this.targetTransform != null)
        {
            // targetTerrain is re-read from the target. For targets without a MapTerrain component
            // it becomes null, even if the Terrain case had set it.
            targetTerrain = this.targetTransform.GetComponent<MapTerrain>();

            // The arrow runs from the message box to the target. Its end offset is the negated x
            // and y offsets plus arrowTargetOffset, and Update reapplies the same formula every
            // frame.
            this.arrow = Game.I.arrowsHandler.CreateDynamicArrowFromTo(this.message.transform, this.targetTransform, 0, false, 0f, 0f, default(Vector3), new Vector3(-this.x_offset + this.arrowTargetOffset.x, -this.y_offset + this.arrowTargetOffset.y, 0f), null, true, true, this.distOffset);
            this.arrow.SetColor(ArrowColor.BROWN_CONTRAST, default(Color));

            // zoomIn locks panning and makes the camera follow the target; otherwise panning is
            // allowed.
            if (this.zoomIn)
            {
                Game.I.cameraZoomer.CanPan = false;
                Game.I.cameraZoomer.ZoomFollow(targetTransform);
            }
            else
            {
                Game.I.cameraZoomer.CanPan = true;
            }
        }
        // With a controller, a click-to-advance step hides the game cursor, except under
        // Building_Placed. Clear turns the cursor back on.
        if (this.RequiresClickToAdvance && StaticInput.CurrentInputSystem == InputSystem.Controller && this.tutorialTrigger != TutorialTrigger.Building_Placed)
        {
            Game.I.cursorGui.SetActive(false);
        }
        if (this.tutorialTrigger == TutorialTrigger.Building_Activation || this.tutorialTrigger == TutorialTrigger.Building_Placed)
        {
            StaticInput.StoppingGridFocus_Flag = true;
        }
        // Research-building triggers restrict the building viewer to science choices; Clear undoes
        // this with SetAllAvailable.
        if (tutorialTrigger == TutorialTrigger.Building_Type_Chosen_Research || tutorialTrigger == TutorialTrigger.Building_Subtype_Chosen_Research || tutorialTrigger == TutorialTrigger.Building_Chosen_Science)
        {
            Game.I.buildingViewer.SetOnlyScienceAvailable();
        }

        // The controller prompt defaults to the accept input, shown only as needed. A
        // RequiredInput other than NONE replaces it and forces it visible.
        this.message.ControllerIconUI.Input = GameInput.accept;
        this.message.ControllerIconUI.alwaysShow = false;
        if(this.RequiredInput != GameInput.NONE)
        {
            this.message.ControllerIconUI.Input = this.RequiredInput;
            this.message.ControllerIconUI.alwaysShow = true;
        }
        this.message.ControllerIconUI.Redraw(true);
        // A non-pausing click-to-advance step under a controller enters special focus, which Clear
        // resets to false.
        if (!this.pause)
        {
            if (this.RequiresClickToAdvance && StaticInput.CurrentInputSystem == InputSystem.Controller)
            {
                FocusGroupStatics.InSpecialFocus = true;
            }
        }
        // The message is positioned against the target. useInitialPosition then overrides its
        // target position with initialPosition, and zoomOut resets the camera zoom.
        this.message.SetTargetTransform(this.targetTransform, this.x_offset);
        if (this.zoomOut)
        {
            Game.I.cameraZoomer.ResetZoom(false);
        }
        if (this.useInitialPosition)
        {
            this.message.targetPosition = this.initialPosition;
        }
        // In contextual mode, activation steps retarget to the first reachable planted building
        // after the arrow and message are placed. This transform then feeds only the input
        // exemption and the selection prompt below. First throws if no such building exists.
        if (this.tutorialTrigger == TutorialTrigger.Building_Activation && TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME)
        {
            this.targetTransform = Game.I.buildingsHandler.AllBuildings().First(x => x.definition.IsPlanted && x.IsReachable).transform;
        }
        // Built after all target resolution so the predicate sees the final targetBuilding and
        // targetTerrain. The research predicates read this.targetTransform each time they run.
        this.completionFunction = this.GetFunction(this.tutorialTrigger, targetBuilding, targetTerrain);
        // Borrows the previous instance's completion predicate through currentTutorialIndex - 1,
        // so this must not be the first step. CheckForBackCO returns to that step once its
        // predicate stops holding.
        if (this.allowBackToPrev)
        {
            this.backFunction = Game._instance.tutorialController.instances[Game._instance.tutorialController.currentTutorialIndex - 1].completionFunction;
        }
        // With a predicate, the target's visual elements are exempted from input blocking so the
        // player can act on it, and polling starts.
        if (this.completionFunction != null)
        {
            this.TemporarySetIgnoreInputBlocking(this.targetTransform);
            this.completionCO = base.StartCoroutine(this.CheckForCompletionCO());
        }
        if (this.backFunction != null)
        {
            this.backCO = base.StartCoroutine(this.CheckForBackCO());
        }
        // Click-to-advance steps enable the advance button and exempt it from input blocking;
        // Clear restores it.
        bool requiresClickToAdvance = this.RequiresClickToAdvance;
        this.message.EnableAdvanceButton(requiresClickToAdvance);
        if (this.RequiresClickToAdvance)
        {
            this.TemporarySetIgnoreInputBlocking(this.message.advanceButton.transform);
        }
        // Schedules AutoComplete with autoAdvanceSeconds, default 3, as the delay. AutoComplete
        // forces completion even if the text is still typing.
        if (this.autoAdvances)
        {
            this.InvokeM(delegate()
            {
                this.AutoComplete();
            }, (float)this.autoAdvanceSeconds);
        }
        // The selection prompt is shown only for steps finished by acting on a target. It follows
        // a ControllerIconUI in the target's hierarchy when one exists, otherwise the target
        // itself.
        this.message.selectionPromptUI.GetComponent<GameUIElement>().Hide();
        if (!this.autoAdvances && this.targetTransform != null && !requiresClickToAdvance)
        {
            this.message.selectionPromptUI.GetComponent<GameUIElement>().Show(true);
            ControllerIconUI componentInChildren = this.targetTransform.GetComponentInChildren<ControllerIconUI>();
            if (componentInChildren != null)
            {
                this.message.selectionPromptUI.GetComponent<FollowTransformUI>().SetFollowing(componentInChildren.transform, default(Vector3), false);
            }
            else
            {
                this.message.selectionPromptUI.GetComponent<FollowTransformUI>().SetFollowing(this.targetTransform, default(Vector3), false);
            }
        }
        this.message.SetEnabled();
        // When instantBuildBuilding is set, the coroutine waits for the game's forced placement of
        // that definition before ending.
        if (this.instantBuildBuilding != null)
        {
            yield return Game.I.PerformForcedPlacementCO(this.instantBuildBuilding);
        }
        yield break;
    }

    /// <summary>
    /// Shifts each letter by 5 times its 1-based position mod 3, a repeating 5, 10, 0 pattern.
    /// Non-letters are kept but still advance the position. Outside Asian languages, a result
    /// between Z and a wraps to A plus 5 times position mod 4, and one past z wraps the same way
    /// from a. hello becomes molqy: h+5=m, e+10=o, l stays, l+5=q, o+10=y. Y at position 1 gives ^,
    /// which wraps to F.
    /// </summary>
    private string Gibberize(string text)
    {
        string gibberish = string.Empty;
        int position = 0;
        foreach (char original in text)
        {
            position++;
            char gibberChar = original;
            if (char.IsLetter(original))
            {
                gibberChar += (char)(5 * (position % 3));
                if (!OConfig.Instance.IsAsianLanguage)
                {
                    if (gibberChar > 'Z' && gibberChar < 'a')
                    {
                        gibberChar = (char)(65f + 5f * (position % 4));
                    }
                    if (gibberChar > 'z')
                    {
                        gibberChar = (char)(97f + 5f * (position % 4));
                    }
                }
            }
            gibberish += gibberChar.ToString();
                
        }
        return gibberish;
    }

    /// <summary>
    /// True only for steps with no trigger that do not auto-advance. These wait for the advance
    /// button instead of a predicate.
    /// </summary>
    public bool RequiresClickToAdvance
    {
        get
        {
            return !this.autoAdvances && this.tutorialTrigger == TutorialTrigger.None;
        }
    }

    /// <summary>
    /// Maps a trigger to a predicate that CheckForCompletionCO polls. Triggers not listed,
    /// including None, give null, so no polling starts. Building and terrain predicates need the
    /// matching target case to have resolved their argument.
    /// </summary>
    private Func<bool> GetFunction(TutorialTrigger trigger, Building targetBuilding, MapTerrain targetTerrain)
    {
        Func<bool> result = null;
        switch (trigger)
        {
            case TutorialTrigger.Building_Activation:
                // In contextual mode, any planted building being activated counts, not only the
                // target.
                if (TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME)
                {
                    result = delegate()
                    {
                        foreach (Building building in Game.I.buildingsHandler.AllBuildings())
                        {
                            if (building.definition.IsPlanted && building.Activated)
                            {
                                return true;
                            }
                        }
                        return false;
                    };
                }
                else
                {
                    result = (() => targetBuilding.Activated);
                }
                break;
            case TutorialTrigger.Building_Deactivation:
                result = (() => targetBuilding.Deactivated);
                break;
            case TutorialTrigger.Building_SpecialEffectRemoval:
                result = (() => targetBuilding.ActionChoice.action == WorkAction.CureBSS);
                break;
            case TutorialTrigger.Building_GrowthAction:
                result = () => Game.I.buildingsHandler.GetAllPipDwellings(false, null, true).Any(x => x.ActionChoice.action == WorkAction.Growth);
                break;
            case TutorialTrigger.Building_OpenSideMenu:
                result = (() => Game.I.buildingActionMenu.IsOpen);
                break;
            case TutorialTrigger.Pips_Free2:
                result = (() => Game.I.pipsHandler.NWorkableFreePips >= 2);
                break;
            case TutorialTrigger.Turn_Passing:
                result = new Func<bool>(Game.I.IsPassDayTime);
                break;
            case TutorialTrigger.Play_Time:
                result = new Func<bool>(Game.I.IsPlayTime);
                break;
            case TutorialTrigger.Terrain_Select:
                result = new Func<bool>(targetTerrain.IsSelected);
                break;
            case TutorialTrigger.Building_Type_Chosen_Research:
                result = (() => Game.I.BuildingPlacementHandler.IsChoosingBuilding() && (Game.I.buildingViewer.SelectedType1 == BuildingType.Scale || Game.I.buildingViewer.SelectedType1 == BuildingType.Special));
                break;
            case TutorialTrigger.Building_Subtype_Chosen_Research:
                result = (() => Game.I.buildingViewer.IsPhaseBuildings() && (Game.I.buildingViewer.SelectedType2 == BuildingType2.Scale_Research || Game.I.buildingViewer.SelectedType2 == BuildingType2.Special_Research));
                break;
            case TutorialTrigger.Building_Chosen_Science:
                result = (() => Game.I.BuildingPlacementHandler.IsChoosingPosition() && (Game.I.BuildingPlacementHandler.SelectedDefinition.buildingType2 == BuildingType2.Scale_Research || Game.I.BuildingPlacementHandler.SelectedDefinition.buildingType2 == BuildingType2.Special_Research));
                break;
            case TutorialTrigger.Building_Placed:
                // In contextual mode, placement counts as done once the first forced placement has
                // finished and position choosing has ended. Otherwise the target terrain needs a
                // planned building or a built one.
                if (TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME)
                {
                    result = (() => !Game.I.isPerformingFirstPlacement && !Game.I.BuildingPlacementHandler.IsChoosingPosition());
                }
                else
                {
                    result = (() => targetTerrain.HasPlannedBuilding() || targetTerrain.HasBuilding() && targetTerrain.Building.IsBuilt);
                }
                break;
            case TutorialTrigger.ResearchTree_Open:
                result = (() => Game.I.researchTree.IsOpen);
                break;
            case TutorialTrigger.ResearchTree_Choose:
                // The step completes when any research is in progress or when the targeted
                // research tree entry is researching.
                result = (() => Game.I.researchHandler.IsCurrentlyResearchingSomething() || (!(this.targetTransform == null) && this.targetTransform.gameObject.GetComponent<ResearchTreeInstance_Tree>().IsResearching()));
                break;
            case TutorialTrigger.ResearchTree_Roll:
                result = (() => this.targetTransform.gameObject.GetComponent<ResearchTreeInstance_Tree>().IsChoiceChosen);
                break;
            case TutorialTrigger.ResearchTree_Close:
                result = new Func<bool>(Game.I.researchTree.IsHidden);
                break;
            case TutorialTrigger.ResearchTree_SelectTab:
                // Completes once the research tree shows section index 2.
                result = (() => Game.I.researchTree.CurrentSectionIndex == 2);
                break;
            case TutorialTrigger.Agepedia_Open:
                result = new Func<bool>(Game.I.eventopedia.IsShown);
                break;
            case TutorialTrigger.Agepedia_Close:
                result = new Func<bool>(Game.I.eventopedia.IsHidden);
                break;
            case TutorialTrigger.Event_Arrived:
                result = new Func<bool>(Game.I.eventGui.IsShown);
                break;
            case TutorialTrigger.Event_Acknowledged:
                result = new Func<bool>(Game.I.eventGui.IsHidden);
                break;
        }
        return result;
    }

    /// <summary>
    /// uiKeyToShow is a comma-separated list with no trimming, so Pool,Sun unlocks both menus but
    /// Pool, Sun unlocks only the pool. Unknown or empty names are ignored. Start unlocks both the
    /// common buttons and the sun menu. Each match is unlocked and then shown, and a menu named
    /// twice is processed twice.
    /// </summary>
    public void UnlockSpecificUI()
    {
        string[] uiKeys = this.uiKeyToShow.Split(',', StringSplitOptions.None);
        List<HidingMenuHandler> menusToUnlock = new List<HidingMenuHandler>();
        foreach (string uiKey in uiKeys)
        {
            switch (uiKey)
            {
                case "Pool":
                    menusToUnlock.Add(Game.I.resourcesPoolGui);
                    break;
                case "Warnings":
                    menusToUnlock.Add(Game.I.variousWarningsHandler);
                    break;
                case "Sun":
                    menusToUnlock.Add(Game.I.dayTimeAnimation);
                    break;
                case "Scales":
                    menusToUnlock.Add(Game.I.scalesHandlerGUI);
                    break;
                case "Time":
                    menusToUnlock.Add(Game.I.daysMenuHandler);
                    break;
                case "Build":
                    menusToUnlock.Add(Game.I.buildingViewer);
                    break;
                case "Actions":
                    menusToUnlock.Add(Game.I.ActionsUi);
                    break;
                case "ActionsL":
                    menusToUnlock.Add(Game.I.ActionsUi_Left);
                    break;
                case "Research":
                    menusToUnlock.Add(Game.I.researchBarGUI);
                    break;
                case "Common":
                    menusToUnlock.Add(Game.I.commonButtonsMenu);
                    break;
                case "Start":
                    menusToUnlock.Add(Game.I.commonButtonsMenu);
                    menusToUnlock.Add(Game.I.dayTimeAnimation);
                    break;
            }
        }
        if (menusToUnlock.Count > 0)
        {
            for (int j = 0; j < menusToUnlock.Count; j++)
            {
                HidingMenuHandler hidingMenuHandler = menusToUnlock[j];
                hidingMenuHandler.Unlock();
                hidingMenuHandler.SetPhaseShown(false, false);
            }
        }
    }

    /// <summary>
    /// Runs while the component is enabled, which ShowCO turns on and Initialise and Hide turn off.
    /// It reapplies distOffset and the creation-time end offset to the live arrow each frame.
    /// </summary>
    private void Update()
    {
        if (this.arrow != null)
        {
            this.arrow.finalDistOffset = this.distOffset;
            this.arrow.toOffset = new Vector3(-this.x_offset + this.arrowTargetOffset.x, -this.y_offset + this.arrowTargetOffset.y, 0f);
        }
    }

    /// <summary>
    /// Waits 2 seconds before the first check, then checks once per frame, skipping frames while
    /// the controller is paused. On success it calls AutoComplete and stops. Clear can stop it
    /// earlier through completionCO.
    /// </summary>
    private IEnumerator CheckForCompletionCO()
    {
        yield return new WaitForSeconds(2f);
        for (;;)
        {
            if (Game.I.tutorialController.IsPaused)
            {
                yield return null;
                continue;
            }
            if (this.completionFunction())
            {
                this.AutoComplete();
                break;
            }
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Checks each frame unless the controller is paused. It stops quietly once this step's own
    /// predicate holds, leaving completion to CheckForCompletionCO. It returns to the previous step
    /// as soon as that step's predicate turns false. Unlike the completion poll, it has no initial
    /// wait.
    /// </summary>
    private IEnumerator CheckForBackCO()
    {
        for (;;)
        {
            if (Game.I.tutorialController.IsPaused)
            {
                yield return null;
                continue;
            }
            if (this.completionFunction != null && this.completionFunction())
            {
                break;
            }
            if (!this.backFunction())
            {
                this.GoToPrevious();
                break;
            }
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Exempts every GameVisualElement on the transform itself, not its children, and ignores null.
    /// Pair it with RestoreSetIgnoreInputBlocking on the same transform.
    /// </summary>
    public void TemporarySetIgnoreInputBlocking(Transform tr)
    {
        if (tr == null)
        {
            return;
        }
        foreach (GameVisualElement gameVisualElement in tr.GetComponents<GameVisualElement>())
        {
            gameVisualElement.TemporarySetIgnoreInputBlocking();
        }
    }

    public void RestoreSetIgnoreInputBlocking(Transform tr)
    {
        if (tr == null)
        {
            return;
        }
        foreach (GameVisualElement gameVisualElement in tr.GetComponents<GameVisualElement>())
        {
            gameVisualElement.RestoreIgnoreInputBlocking();
        }
    }

    /// <summary>
    /// Forces completion so that text still typing does not hold the step back.
    /// </summary>
    private void AutoComplete()
    {
        this.Complete(true);
    }

    private void GoToPrevious()
    {
        this.controller.GoToPreviousTutorial();
    }

    public void AutoCompleteText()
    {
        this.message.CompleteText();
    }

    /// <summary>
    /// Returns early when the focused group has IgnoreSpecialFocus set, or when the step is already
    /// completed, so the button, the timer and the poll complete it once. A non-forced call while
    /// text is still typing only finishes the text, so a first click reveals it and a second click
    /// advances. After Clear, the step either opens the instruction named by instructionName with
    /// the tutorial input layer closed, or tells the controller to advance.
    /// </summary>
    public void Complete(bool forceCompletion = false)
    {
        if (FocusGroupStatics.CurrentlyFocused != null && FocusGroupStatics.CurrentlyFocused.IgnoreSpecialFocus != false)
        {
            return;
        }
        if (this.completed)
        {
            return;
        }
        if (!forceCompletion && !this.message.textUI.IsCompleted())
        {
            this.AutoCompleteText();
            return;
        }
        this.completed = true;
        Debug.LogWarning("COMPLETED " + key);
        this.Clear();
        if (this.triggersInstruction)
        {
            this.controller.EndShowing();
            InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.TUTORIAL);
            Game.I.instructionsHandler.Show(instructionName);
            return;
        }
        this.controller.AdvanceToNextTutorial();
    }

    /// <summary>
    /// Undoes what ShowCO set up: the cursor, the input exemptions, special focus, the prompt, the
    /// arrow, both polls, the paused creature and the restricted building viewer. It neither resets
    /// completed nor disables the component.
    /// </summary>
    public void Clear()
    {
        Game.I.cursorGui.SetActive(true);
        this.RestoreSetIgnoreInputBlocking(this.message.advanceButton.transform);
        FocusGroupStatics.InSpecialFocus = false;
        this.message.selectionPromptUI.GetComponent<GameUIElement>().Hide();
        // The target exemption is restored only when a predicate exists, matching the condition
        // under which ShowCO granted it.
        if (this.completionFunction != null)
        {
            this.RestoreSetIgnoreInputBlocking(this.targetTransform);
        }
        this.RemoveArrow();
        if (this.completionCO != null)
        {
            base.StopCoroutine(this.completionCO);
        }
        this.completionCO = null;

        if (this.backCO != null)
        {
            base.StopCoroutine(this.backCO);
        }
        this.backCO = null;
        if (this.targetCreature != null)
        {
            this.targetCreature.UnpauseWalking();
        }
        if (tutorialTrigger == TutorialTrigger.Building_Type_Chosen_Research || tutorialTrigger == TutorialTrigger.Building_Subtype_Chosen_Research || tutorialTrigger == TutorialTrigger.Building_Chosen_Science)
        {
            Game.I.buildingViewer.SetAllAvailable();
        }
    }
    
    /// <summary>
    /// Hands the arrow back to the arrows handler and nulls the field, so a second call does
    /// nothing.
    /// </summary>
    public void RemoveArrow()
    {
        if (this.arrow != null)
        {
            Game.I.arrowsHandler.RemoveArrow(this.arrow);
        }
        this.arrow = null;
    }

    public bool prepareForTesting;

    [Header("New In-Game Tutorial")]
    public bool skipCompletelyIfInGame;

    /// <summary>
    /// In contextual in-game mode, this turns the target into CustomOrNone at show time.
    /// </summary>
    public bool skipTargetingIfInGame;

    public bool isTurnEnding;

    /// <summary>
    /// The speaker kind selects the portrait, name, background and voice in ShowCO. Elder, pip and
    /// scale are voiced characters, and any other kind is narrated.
    /// </summary>
    [Header("Talking")]
    public GameDefinitionType TalkingDefinitionType;

    public AnimChoice TalkingAnim;

    public AudioID AudioType;

    /// <summary>
    /// Indexes the cutscene pip lookup or the scale balance list, depending on
    /// TalkingDefinitionType.
    /// </summary>
    public int TalkingSequentialIndex;

    /// <summary>
    /// Sets the controller input shown on the message prompt; NONE keeps the default accept prompt.
    /// </summary>
    [Header("Controller")]
    public GameInput RequiredInput;

    /// <summary>
    /// Localization key for the text and its _controller variant. An empty key falls back to the
    /// object name in Initialise.
    /// </summary>
    [Header("Params")]
    public string key;

    /// <summary>
    /// Overwritten by most target kinds at show time; TargetObject uses the value as set
    /// beforehand.
    /// </summary>
    public Transform targetTransform;

    /// <summary>
    /// The creature whose walking is paused while it is targeted; Clear unpauses it.
    /// </summary>
    public Creature targetCreature;

    /// <summary>
    /// Replaces the message's target position when useInitialPosition is set.
    /// </summary>
    public Vector2 initialPosition = Vector2.zero;

    /// <summary>
    /// Added to the arrow end offset. Prediction and ProphecyEvent targets overwrite its y with
    /// -26.
    /// </summary>
    public Vector2 arrowTargetOffset = Vector2.zero;

    /// <summary>
    /// Added to the per-target offsets, so it moves both the message and the arrow end.
    /// </summary>
    public Vector2 msgPositionOffset = Vector2.zero;

    public TutorialTarget tutorialTarget;

    /// <summary>
    /// Its format depends on tutorialTarget: a resource name, free, a building name with _x_y or
    /// _inactive, a scale name, a list index, a definition name, an object name, or x y.
    /// </summary>
    public string tutorialTargetAdditionalInfo;

    public Sprite exampleSprite;

    /// <summary>
    /// Delay in seconds before an auto-advancing step completes.
    /// </summary>
    public int autoAdvanceSeconds = 3;

    public bool zoomIn;

    public bool zoomOut;

    public TutorialTrigger tutorialTrigger;

    /// <summary>
    /// Rebuilt on each show. It is public so a later step with allowBackToPrev can borrow it.
    /// </summary>
    public Func<bool> completionFunction;

    public bool allowBackToPrev;

    /// <summary>
    /// The previous step's predicate; while it keeps holding, this step stays.
    /// </summary>
    public Func<bool> backFunction;

    public bool useInitialPosition;

    /// <summary>
    /// Final distance offset passed to the arrow at creation and each frame in Update.
    /// </summary>
    public float distOffset;

    public bool disallowFollowY;

    public bool autoAdvances;

    /// <summary>
    /// Whole seconds the message stays hidden before the waiting loops in ShowCO.
    /// </summary>
    public int delay;

    /// <summary>
    /// The instruction opened on completion when triggersInstruction is set.
    /// </summary>
    public string instructionName = "";

    public bool triggersInstruction;

    public bool loneTutorial;

    public bool autoAppears;

    public int appearsAtTurn;

    /// <summary>
    /// Keeps the message hidden and, in contextual mode, completes the section and skips the
    /// tutorial.
    /// </summary>
    public bool pause;

    /// <summary>
    /// Section passed to SetSectionCompleted for pausing steps in contextual mode.
    /// </summary>
    public int tutorialSectionIndex;

    /// <summary>
    /// Comma-separated menu names read by UnlockSpecificUI.
    /// </summary>
    public string uiKeyToShow = string.Empty;

    public bool unlockCurrentUI;

    public bool unlockAllUI;

    /// <summary>
    /// Granted at its maximum when shown, if its type is set.
    /// </summary>
    public Resource bonusResource;

    /// <summary>
    /// Built instantly at bonusBuildingX and bonusBuildingY plus DeltaPlacements.
    /// </summary>
    public BuildingDefinition bonusBuilding;

    /// <summary>
    /// Awaited through the game's forced placement at the end of ShowCO.
    /// </summary>
    public BuildingDefinition instantBuildBuilding;

    public int bonusBuildingX;

    public int bonusBuildingY;

    public bool CannotCloseBuildingPlacement;

    /// <summary>
    /// Set by Initialise; it receives advance, back and end-of-showing calls.
    /// </summary>
    private TutorialController controller;

    /// <summary>
    /// Set by Initialise; it holds the text, preview, backgrounds, buttons and prompts that this
    /// step drives.
    /// </summary>
    private TutorialMessage message;

    private Arrow arrow;

    /// <summary>
    /// Per-show horizontal offset for the arrow end and the message position; the next field is its
    /// vertical counterpart.
    /// </summary>
    private float x_offset;

    private float y_offset;

    /// <summary>
    /// Handle for CheckForCompletionCO so Clear can stop it; backCO does the same for
    /// CheckForBackCO.
    /// </summary>
    private Coroutine completionCO;

    private Coroutine backCO;

    /// <summary>
    /// Guards Complete against running twice. ShowCO resets it.
    /// </summary>
    private bool completed;
}
