/*
 * Menu button that opens the exploration panel. Both of its images show either the started pack's
 * target terrain icon or a not-started sprite, and are resized to the sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Age.Exploration
{
    public class OpenExplorationPanelButton : AbstractMenuButton
    {
        public Image iconUI;
        public Image iconBGUI;
        public Sprite notStartedSprite;

        public override void Awake()
        {
            base.Awake();
            // Set after base.Awake, so this choice wins over whatever the base sets: the button
            // can't be used during pause.
            isEnabledDuringPause = false;
        }

        public override void PerformLogic(bool isOn)
        {
            // isOn is ignored; every press opens the panel with false.
            Game.I.ExplorationPanelUI.OpenMenu(false);
        }

        public void SetStarted(ExplorationPack pack)
        {
            iconUI.sprite = pack.targetTerrain.SpecificIcon;
            iconBGUI.sprite = pack.targetTerrain.SpecificIcon;
            iconUI.ForceNativeSize();
            iconBGUI.ForceNativeSize();
            RefreshIconSizes();
        }

        public void SetNotStarted()
        {
            iconUI.sprite = notStartedSprite;
            iconBGUI.sprite = notStartedSprite;
            RefreshIconSizes();
        }

        private void RefreshIconSizes()
        {
            iconUI.ForceNativeSize();
            iconBGUI.ForceNativeSize();
        }
    }
}
