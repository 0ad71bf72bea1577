/*
 * Card for one pack in the selection panel. AssignPack fills its icons and cost slots once,
 * OnEnable refreshes whether the pack can be started each time the card is shown, and clicking
 * calls back into ExplorationPanelUI.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Age.Exploration {
    public class ExplorationPackUI : MonoBehaviour {
        ExplorationPack pack;
        public ExplorationPack Pack => pack;
        ExplorationCostUI[] costUIs;
        public Image terrainImageUI;
        public ValuedIconUI daysUI;
        public ValuedIconUI pipsUI;
        public TextUI successTextUI;

        public void AssignPack(ExplorationPack pack) {
            this.pack = pack;
            terrainImageUI.sprite = pack.targetTerrain.SpecificIcon;
            daysUI.SetNumber(pack.durationDays);
            pipsUI.SetNumber(pack.nPips);
            // A successRatio of 0.75 shows as 75%; fractional percents round to a whole number.
            successTextUI.Text = string.Format("{0:0}%", pack.successRatio * 100);

            // Cost slots come from child objects: all are hidden and the first costs.Count are
            // shown, so the card needs at least as many slots as the pack has costs.
            costUIs = GetComponentsInChildren<ExplorationCostUI>();
            costUIs.ForEach(x => x.Hide());
            for(int i = 0; i < pack.costs.Count; i++) {
                var cost = pack.costs[i];
                costUIs[i].AssignCost(cost);
                costUIs[i].Show();
            }
        }

        public void SelectThisPack() {
            Game.I.ExplorationPanelUI.SelectPackUI(this);
        }

        private void OnEnable() {
            if(button == null) {
                button = GetComponentInChildren<AbstractMenuButton>();
            }

            // Skipped during an expedition, leaving the panel's phase settings alone, and before
            // AssignPack has run, as when the card is first instantiated.
            if (Game.I.ExplorationHandler.ExplorationInProgress) return;

            if (pack == null) return;


            var canPay = Game.I.ExplorationHandler.CanPayCost(pack);
            // A pack also needs an activable building for its terrain, the one the explorers walk
            // to.
            canPay = canPay && Game.I.buildingsHandler.ActivableBuildings().Any(b => b.definition.expeditionTerrain == pack.targetTerrain);
            button.SetInteractable(canPay);

            for(int i = 0; i < pack.costs.Count; i++) {
                var cost = pack.costs[i];
                bool availability = Game.I.ExplorationHandler.CanPayCost(cost);
                costUIs[i].SetAvailabilityState(availability);
            }

        }

        AbstractMenuButton button;
    }
}
