/*
 * Side-bar for expeditions. It starts hidden and disabled, then enables itself on a new day once
 * an activable exploration building exists. For a started pack it shows the target terrain icon,
 * the pip count and day progress; the selection phase hides these again. When expeditions are off
 * in config, it hides and never subscribes to day events.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Age.Exploration
{
    public class ExplorationBarUI : SideBarUI
    {
        public ExplorationDaysUI daysUI;
        public OpenExplorationPanelButton openPanelButton;
        public ValuedIconUI pipsUI;

        /// <summary>
        /// The icon and its background both take the same terrain sprite.
        /// </summary>
        private void SetTerrain(TerrainDefinition terrain)
        {
            openPanelButton.iconUI.sprite = terrain.SpecificIcon;
            openPanelButton.iconBGUI.sprite = terrain.SpecificIcon;
        }

        private void RemoveTerrain()
        {
            openPanelButton.iconUI.sprite = SpritesHandler.Instance.emptySprite;
            openPanelButton.iconBGUI.sprite = SpritesHandler.Instance.emptySprite;
        }

        private void SetPips(int nPips)
        {
            pipsUI.SetNumber(nPips);
        }

        public override void Initialise()
        {
            base.Initialise();

            // With expeditions off, the bar returns before subscribing to onStartNewDay, so
            // CheckEnableUI never runs and the bar stays disabled.
            if (!GConfig.I.EnabledExpeditions)
            {
                SetPhaseHidden();
                Disable();
                Hide();
                return;
            }

            // Subscribing to the day event is the only route to enabling the bar.
            Game.I.onStartNewDay += HandleStartNewDay;

            SetPhaseHidden();
            Disable();
        }

        public void StartExploration(ExplorationPack pack)
        {
            // Progress restarts at day 0 out of the pack's duration.
            daysUI.SetCurrentDays(0);
            daysUI.SetTotalDays(pack.durationDays);

            SetTerrain(pack.targetTerrain);
            SetPips(pack.nPips);

            pipsUI.Show();
            daysUI.Show();
        }

        private void HandleStartNewDay()
        {
            CheckEnableUI();
        }

        public void StepTurn()
        {
            var handler = Game.I.ExplorationHandler;

            daysUI.SetCurrentDays(handler.DaysElapsed);
            // Passes the previous and current day with the total. For example, day 3 of a 10-day
            // pack gives (2, 3, 10).
            StartCoroutine(AdvanceCompletionCO(handler.DaysElapsed - 1, handler.DaysElapsed, handler.CurrentPack.durationDays, false));
        }

        public void SetPhase_Selection()
        {
            pipsUI.Hide();
            daysUI.Hide();
            RemoveTerrain();
        }

        private void CheckEnableUI()
        {
            // Once enabled, the building scan is skipped on later days.
            if (_isEnabled) return;
            if (ShouldEnableUI()) Enable();
        }

        private bool ShouldEnableUI()
        {
            // True as soon as any activable building has the Special_Exploration type.
            return Game.I.buildingsHandler
                .ActivableBuildings()
                .Any(x => x.definition.buildingType2 == BuildingType2.Special_Exploration);
        }
    }
}
