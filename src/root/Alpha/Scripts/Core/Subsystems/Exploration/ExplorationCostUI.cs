using UnityEngine.UI;

namespace Age.Exploration {
    // One cost of an exploration pack: the icon of what is paid and how many, marked when it cannot be paid now.
    public class ExplorationCostUI : GameUIElement {
        public Image iconUI;
        public TextUI numberUI;
        public PulseColor unavailableColor = PulseColor.RED;

        PackCost cost;
        public PackCost Cost => cost;

        public void AssignCost(PackCost cost) {
            this.cost = cost;
            iconUI.sprite = cost.def.SpecificIcon;
            numberUI.Text = cost.number.ToString();
        }

        public void SetAvailabilityState(bool available) {
            iconUI.material = available ? null : Game.I.materialHelper.GetUIMaterial(unavailableColor);
            numberUI.color = available ? UnityEngine.Color.white : UnityEngine.Color.red;
        }
    }
}
