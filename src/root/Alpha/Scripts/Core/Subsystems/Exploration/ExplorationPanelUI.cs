/*
 * Selection panel for expeditions. It builds a card per pack from a template, tracks the selected
 * card, confirms and starts the expedition, and follows the handler's start, step and complete
 * events to switch phases and advance the day display and progress bar. Initialise creates cards
 * only for packs the handler holds at that moment, so the handler's packs must be loaded first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Age.Exploration {
    public class ExplorationPanelUI : MessagePanel {
        public List<ExplorationPackUI> packUIs;
        public ExplorationDaysUI explorationDaysUI;
        public PackResultPoolUI resultPoolUI;
        public StartExplorationButton startExplorationButton;
        public ExplorationBarUI explorationBarUI;
        public ExplorationPackUI packUIprefab;
        public Transform packUisPivot;

        public ExplorationPackUI currentSelectedPackUI;

        ExplorationHandler explorationHandler;

        public void Initialise(ExplorationHandler explorationHandler) {
            base.Initialise();
            this.explorationHandler = explorationHandler;
            foreach (var pack in explorationHandler.packs) {
                AddPack(pack);
            }
            // The template is a scene object and is hidden only after cloning, so the clones stay
            // active.
            packUIprefab.SetActive(false);

            explorationHandler.onStartExploration += SetPhase_InProgress;
            explorationHandler.onCompleteExploration += SetPhase_Selection;
            explorationHandler.onStepExploration += StepTurn;

            ResetState();
            SetPhase_Selection();
        }

        void ResetState() {
            resultPoolUI.RemoveResults();
        }

        void AddPack(ExplorationPack pack) {
            var packUi = Instantiate(packUIprefab).gameObject;
            // SetParent keeps world scale by default, so the local scale is reset to one
            // afterwards.
            packUi.transform.SetParent(packUisPivot);
            packUi.transform.localScale = Vector3.one;

            var ui = packUi.GetComponent<ExplorationPackUI>();
            ui.AssignPack(pack);
            packUIs.Add(ui);
        }

        /// <summary>
        /// Only one card stays pressed, and the result pool then lists the selected pack's possible
        /// results.
        /// </summary>
        public void SelectPackUI(ExplorationPackUI packUIToSelect) {
            startExplorationButton.Enable();
            foreach(var packUI in packUIs) {
                packUI.GetComponent<AbstractMenuButton>().KeepPressed(false);
            }

            currentSelectedPackUI = packUIToSelect;
            currentSelectedPackUI.GetComponent<AbstractMenuButton>().KeepPressed(true);

            resultPoolUI.SetResults(packUIToSelect.Pack.possibleResults);
        }

        /// <summary>
        /// Costs are rechecked at click time because resources may have changed since the card was
        /// shown; nothing happens if the pack is unaffordable.
        /// </summary>
        public void TryStartExploration() {
            if (explorationHandler.CanPayCost(currentSelectedPackUI.Pack)) {
                Game.I.confirmationMessage.PoseQuestion(Cat.Localization.LocalizationEngine.GetText("question_are_you_sure"), StartExploration, null, false);
            }
        }

        void StartExploration() {
            explorationHandler.StartExploration(currentSelectedPackUI.Pack);

            // The day display starts at 0 of durationDays; StepTurn later moves it to DaysElapsed.
            explorationDaysUI.SetCurrentDays(0);
            explorationDaysUI.SetTotalDays(currentSelectedPackUI.Pack.durationDays);
            explorationBarUI.StartExploration(currentSelectedPackUI.Pack);
            SetPhase_InProgress();
        }


        void StepTurn() {
            explorationBarUI.StepTurn();
            explorationDaysUI.SetCurrentDays(explorationHandler.DaysElapsed);
        }

        /// <summary>
        /// The selected card stays enabled as the running pack, and the start button stays off
        /// until completion.
        /// </summary>
        void SetPhase_InProgress() {
            foreach(var packUi in packUIs) {
                if(packUi != currentSelectedPackUI) {
                    packUi.GetComponent<AbstractMenuButton>().Disable();
                }
            }
            startExplorationButton.Disable();
        }

        /// <summary>
        /// The start button remains off until a card is selected again.
        /// </summary>
        void SetPhase_Selection() {
            foreach(var packUi in packUIs) {
                packUi.GetComponent<AbstractMenuButton>().Enable();
            }
            startExplorationButton.Disable();
            explorationBarUI.SetPhase_Selection();
        }
    }

}
