/*
 * Drives the row of warning icons and the next-turn warning display. Initialise builds the icon
 * list, ties each icon's hide phase to its root object, wires click actions that pulse the
 * matching pips or animals, and subscribes CheckNewWarnings to day-phase, building and research
 * events. CheckNewWarnings sets the next-turn warning and the research icon, while Update,
 * throttled to every sixth frame, shows or hides the other icons from live game counts. An icon
 * the player dismisses stays hidden until the next day starts.
 */
using System;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine.Events;
using UnityEngine.UI;

public class VariousWarningsHandler : HidingMenuHandler
{
    /// <summary>
    /// Static, unlike the other two switches. It decides both whether the hints icon joins the list
    /// and whether Update may show that icon.
    /// </summary>
    public static bool SHOW_HINTS_WARNING;
    public bool SHOW_RESEARCH_WARNING;
    public bool SHOW_DAILY_MESSAGES;
    public InstructionsWarning hintsWarningIcon;
    public WarningIcon workersWarningIcon;
    public WarningIcon middleWorkersWarningIcon;
    public WarningIcon researchWarningIcon;
    public WarningIcon foodWarningIcon;
    public WarningIcon animalFoodWarningIcon;
    public WarningIcon resourceCapWarningIcon;

    List<WarningIcon> icons = new List<WarningIcon>();
    /// <summary>
    /// Frames left to skip before Update runs its checks again.
    /// </summary>
    int UPDATE_COUNTER = 0;
    public override void Initialise()
    {
        base.Initialise();
        // Cleared first so that calling Initialise again does not add the icons twice.
        icons.Clear();
        if (SHOW_HINTS_WARNING)
        {
            icons.Add(hintsWarningIcon);
        }
        icons.Add(workersWarningIcon);
        icons.Add(middleWorkersWarningIcon);

        if(SHOW_RESEARCH_WARNING)
            icons.Add(researchWarningIcon);

        icons.Add(foodWarningIcon);
        icons.Add(animalFoodWarningIcon);
        icons.Add(resourceCapWarningIcon);

        for (int i = 0; i < icons.Count; i++)
        {
            WarningIcon wi = icons[i];
            wi.Initialise();
            // When a hide transition completes, the icon's root object is switched off; any other
            // phase switches it on. wi is declared inside the loop, so each lambda captures its
            // own icon.
            wi.onPhaseCompleted = (phase) => wi.RootParentGO.SetActive(phase != HidingMenuHandler.HidingMenuPhase.Hide);
        }

        var buttonWorkers = workersWarningIcon.GetComponentInChildren<Button>();
        // Existing listeners are removed before adding, so repeated initialisation leaves one
        // handler per button.
        buttonWorkers.onClick.RemoveAllListeners();
        buttonWorkers.onClick.AddListener(() => Game.I.ActionsUi.PulseAvailablePipsOfClass(Game.I.pipsHandler.defaultClassDef));

        var buttonMiddleWorkers = middleWorkersWarningIcon.GetComponentInChildren<Button>();
        buttonMiddleWorkers.onClick.RemoveAllListeners();
        buttonMiddleWorkers.onClick.AddListener(() => Game.I.ActionsUi.PulseAvailablePipsOfClass(Game.I.pipsHandler.middleClassDef));

        var buttonFood = foodWarningIcon.GetComponentInChildren<Button>();
        buttonFood.onClick.RemoveAllListeners();
        buttonFood.onClick.AddListener(() => Game.I.ActionsUi.PulseHungryPips());

        var buttonAnimalFood = animalFoodWarningIcon.GetComponentInChildren<Button>();
        buttonAnimalFood.onClick.RemoveAllListeners();
        buttonAnimalFood.onClick.AddListener(() => Game.I.ActionsUi.PulseHungryAnimals());

        // A new day clears every dismissal and runs the phase check with the new-day branch. The
        // three day phases run it without that branch, and building or research changes only
        // recheck research and predictions.
        Game.I.onStartNewDay += () =>
        {
            foreach (WarningIcon icon in icons)
                icon.Dismissed = false;
            CheckNewWarnings(true, true);
        };

        Game.I.onStartPhaseMorning += () => CheckNewWarnings(false, true);
        Game.I.onStartNight += () => CheckNewWarnings(false, true);
        Game.I.onStartAfternoon += () => CheckNewWarnings(false, true);

        Game.I.buildingsHandler.onBuildingsStatusUpdate += () => CheckNewWarnings(false, false);
        Game.I.researchHandler.onEnabling += () => CheckNewWarnings(false, false);
        Game.I.researchHandler.onResearchCompleted += (definition) => CheckNewWarnings(false, false);
        Game.I.researchHandler.onResearchStarted += (definition) => CheckNewWarnings(false, false);
    }

    void CheckNewWarnings(bool newDay= false, bool triggerPhases= false)
    {
        // The next-turn warning starts from no warning on every check and is rebuilt below.
        Game.I.NextTurnWarningUI.SetNoWarning();

        // During pass-turn time the phase warning wins, and the method returns before research and
        // predictions are checked. A new day goes on to those checks after its optional message.
        if(triggerPhases)
        {
            if (newDay)
            {
                if (SHOW_DAILY_MESSAGES)
                {
                    ShortMessageGUI.AddMessage("msg_phase_turn".Localize(), "turns");
                }
            }
            else if (Game.I.IsAnyPassTurnTime())
            {
                switch (Game.I.dayTime)
                {
                    case DayTime.Morning:
                        Game.I.NextTurnWarningUI.SetWorkTime();
                        if (SHOW_DAILY_MESSAGES)
                        {
                            ShortMessageGUI.AddMessage("msg_phase_work".Localize(), "build");
                        }
                        break;
                    case DayTime.Afternoon:
                        Game.I.NextTurnWarningUI.SetWorkTime();
                        break;
                    case DayTime.Night:
                        Game.I.NextTurnWarningUI.SetNightTime();
                        if (SHOW_DAILY_MESSAGES)
                        {
                            ShortMessageGUI.AddMessage("msg_phase_night".Localize(), "phase_night");
                        }
                        break;
                    default:
                        // Any dayTime other than the three handled phases throws.
                        throw new ArgumentOutOfRangeException();
                }
                return;
            }
        }

        // Needing research takes priority: predictions are considered only when nothing needs
        // researching, and SetEventIncoming is called for every prediction due tomorrow.
        var nextResItem = Game.I.researchHandler.ShouldResearchSomething();

        if (SHOW_RESEARCH_WARNING)
        {
            if (nextResItem)
                researchWarningIcon.SetPhaseShown();
            else
                researchWarningIcon.SetPhaseHidden();
        }

        if (nextResItem)
        {
            Game.I.NextTurnWarningUI.SetResearchNeeded();
        }
        else
        {
            foreach (var uiPrediction in Game.I.uiPredictionList.UIPredictions)
            {
                if (uiPrediction.IsTomorrow())
                {
                    Game.I.NextTurnWarningUI.SetEventIncoming(uiPrediction);
                }
            }
        }
    }

    /// <summary>
    /// Resource list from the last time the cap warning was shown, kept so its tooltip is rebuilt
    /// only when the list changes.
    /// </summary>
    List<ResourceType> willGoOverCapList = new List<ResourceType>();

    public override void Update()
    {
        base.Update();

        // After a run the counter is set to 5 and every frame counts it down, so the checks run
        // once every six frames.
        if (UPDATE_COUNTER > 0)
        {
            UPDATE_COUNTER--;
            return;
        }

        UPDATE_COUNTER = 5;

        if (SHOW_HINTS_WARNING)
        {
            if (hintsWarningIcon.Dismissed == false && hintsWarningIcon.currentNumber > 0)
            {
                // Root objects are switched on before showing, because a completed hide phase
                // switched them off.
                hintsWarningIcon.RootParentGO.SetActive(true);
                hintsWarningIcon.SetPhaseShown();
            }
            else
            {
                hintsWarningIcon.SetPhaseHidden();
            }
        }
        else
        {
            hintsWarningIcon.SetPhaseHidden();
        }

        // Each worker icon shows the number of available actions for its class and appears only
        // while actions are available and the player has not dismissed it.
        if (workersWarningIcon.Dismissed == false && Game.I.actionsHandler.HasAvailableActions(Game.I.pipsHandler.defaultClassDef))
        {
            workersWarningIcon.RootParentGO.SetActive(true);
            workersWarningIcon.SetNumber(Game.I.actionsHandler.AvailableActionsOfClass(Game.I.pipsHandler.defaultClassDef));
            workersWarningIcon.SetPhaseShown();
        }
        else
        {
            workersWarningIcon.SetPhaseHidden();
        }

        if (middleWorkersWarningIcon.Dismissed == false && Game.I.actionsHandler.HasAvailableActions(Game.I.pipsHandler.middleClassDef))
        {
            middleWorkersWarningIcon.RootParentGO.SetActive(true);
            middleWorkersWarningIcon.SetNumber(Game.I.actionsHandler.AvailableActionsOfClass(Game.I.pipsHandler.middleClassDef));
            middleWorkersWarningIcon.SetPhaseShown();
        }
        else
        {
            middleWorkersWarningIcon.SetPhaseHidden();
        }

        int nWithoutPeopleFood = 0;
        // Called with true for the people count and with false for the animal count below.
        nWithoutPeopleFood = Game.I.buildingsHandler.GetNWithoutFood(true);
        if (foodWarningIcon.Dismissed == false && nWithoutPeopleFood > 0)
        {
            foodWarningIcon.RootParentGO.SetActive(true);
            foodWarningIcon.SetNumber(nWithoutPeopleFood);
            foodWarningIcon.SetPhaseShown();
        }
        else
        {
            foodWarningIcon.SetPhaseHidden();
        }

        int nWithoutAnimalFood = 0;
        nWithoutAnimalFood = Game.I.buildingsHandler.GetNWithoutFood(false);
        if (animalFoodWarningIcon.Dismissed == false && nWithoutAnimalFood > 0)
        {
            animalFoodWarningIcon.RootParentGO.SetActive(true);
            animalFoodWarningIcon.SetNumber(nWithoutAnimalFood);
            animalFoodWarningIcon.SetPhaseShown();
        }
        else
        {
            animalFoodWarningIcon.SetPhaseHidden();
        }

        int overcap;
        List<ResourceType> resList = Game.I.resourcesHandler.WillGoOverCap(out overcap);
        bool tooltipChanged = false;
        // The lists are compared by length and then by resource ID in order, so the same resources
        // in another order also count as a change: a cached A, B against a new B, A is a change.
        if (willGoOverCapList.Count != resList.Count)
        {
            tooltipChanged = true;
        } else
        {
            for(int i = 0; i < resList.Count; i++)
            {
                if(willGoOverCapList[i].ID != resList[i].ID)
                {
                    tooltipChanged = true;
                    break;
                }
            }
        }

        // The cache is refreshed only while the icon is shown, and the tooltip is relocalised with
        // the joined resource names only when the list differs.
        if (resourceCapWarningIcon.Dismissed == false && resList.Count > 0)
        {
            willGoOverCapList.Clear();
            willGoOverCapList.AddRange(resList);
            if (tooltipChanged)
            {
                resourceCapWarningIcon.autoTooltipText = "warning_resourcecap".Localize(resList.ToJoinedStringGame());
            }
            resourceCapWarningIcon.RootParentGO.SetActive(true);
            resourceCapWarningIcon.SetPhaseShown();
        }
        else
        {
            resourceCapWarningIcon.SetPhaseHidden();
        }
    }
}
